/*
 * A transparent dashed frame in the editor's default handle colour that lets touches pass through
 * to the views below.
 */
namespace PE.LabelEditor.Mobile;

public class SelectedObjectVisual : DashingFrame {
    public SelectedObjectVisual() {
        BorderColor = (Color) EditorControl.HandleColorProperty.DefaultValue;
        DashLength = 4f;
        DashWidth = 2f;
        IsDashed = true;
        InputTransparent = true;
        BackgroundColor = Colors.Transparent;
    }
}

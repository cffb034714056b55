//Resources/Shapes/ResizeType.cs
namespace PE.LabelEditor.Mobile.Shapes
{
    /// <summary>
    /// Chooses which axis factor drives a resize: horizontal or vertical.
    /// </summary>
    public enum ResizeType
    {
        UseHorizontal,
        UseVertical,
    }
}

/*
 * Partial view that raises its WifiSelected event each time it is given a size, before the base
 * layout handling runs.
 */
namespace BelneNor.PartialViews;

public partial class NonAEPPWifiSetupPageOne_WorkOnlineView : BaseSVGDrawableView
{
    public event EventHandler? WifiSelected;

    public NonAEPPWifiSetupPageOne_WorkOnlineView()
    {
        InitializeComponent();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        // Handlers receive null event args, and may run several times as layout repeats.
        this.WifiSelected?.Invoke(this, null);
        base.OnSizeAllocated(width, height);
    }
}

/*
 * Partial view that raises WifiSelected whenever the layout gives it a size, before base layout
 * handling.
 */
namespace BelneNor.PartialViews;

public partial class WifiDirectSetupPageOne_PrinterInstructionsView : BaseSVGDrawableView
{
    public event EventHandler WifiSelected;
    public WifiDirectSetupPageOne_PrinterInstructionsView()
	{
		InitializeComponent();
	}
	protected override void OnSizeAllocated(double width, double height)
	{
		// Fires on every size allocation, not just once, and passes null event args.
		WifiSelected?.Invoke(this, null);
		base.OnSizeAllocated(width, height);
	}
}

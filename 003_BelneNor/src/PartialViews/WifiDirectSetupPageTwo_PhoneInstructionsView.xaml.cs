namespace BelneNor.PartialViews;

/// <summary>
/// The Wi-Fi Direct setup's second page (after the printer's instructions): the phone joins the
/// printer's own network before the printers are looked for.
/// </summary>
public partial class WifiDirectSetupPageTwo_PhoneInstructionsView : BaseSVGDrawableView
{
    public WifiDirectSetupPageTwo_PhoneInstructionsView()
    {
        InitializeComponent();
    }
}

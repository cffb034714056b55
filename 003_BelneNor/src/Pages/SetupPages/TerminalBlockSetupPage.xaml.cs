/*
 * Builds a setup page by passing the given terminal block view to the base constructor.
 */
namespace BelneNor.Pages.SetupPages;

public partial class TerminalBlockSetupPage : BaseSetupPage
{
	public TerminalBlockSetupPage(PartialViews.LabelSetupViews.TerminalBlockSetupView terminalBlockSetupView) : base(terminalBlockSetupView)
	{
		InitializeComponent();

        // Bindings in the page markup resolve against this page.
        BindingContext = this;
    }
}

/*
 * A setup page for breaker box labels that hands its injected view to BaseSetupPage.
 */
using BelneNor.PartialViews.LabelSetupViews;


namespace BelneNor.Pages.SetupPages;

public partial class BreakerBoxSetupPage : BaseSetupPage
{
    public BreakerBoxSetupPage(BreakerBoxSetupView breakerBoxSetupView) : base(breakerBoxSetupView)
    {
        InitializeComponent();
        this.BindingContext = this;
    }
}

/*
 * Wraps a FlagSetupView in a setup page by passing it to the BaseSetupPage constructor.
 */
using BelneNor.PartialViews.LabelSetupViews;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages.SetupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlagSetupPage : BaseSetupPage
    {
        public FlagSetupPage(FlagSetupView flagSetupView) : base(flagSetupView)
        {
            InitializeComponent();
            // Points XAML bindings at the page's own properties rather than at the view.
            BindingContext = this;
        }
    }
}

/*
 * Passes an injected PatchPanelSetupView to BaseSetupPage and makes the page its own binding
 * source.
 */
using BelneNor.PartialViews.LabelSetupViews;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages.SetupPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PatchPanelSetupPage: BaseSetupPage
{
    public PatchPanelSetupPage(PatchPanelSetupView patchPanelSetupView) :base(patchPanelSetupView)
    {
        InitializeComponent();
        // XAML bindings on this page resolve against the page's own properties.
        BindingContext = this;
    }
}

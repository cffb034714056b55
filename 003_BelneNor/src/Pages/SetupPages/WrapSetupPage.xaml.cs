/*
 * Setup page that passes the injected wrap setup view to the base setup page, then binds its XAML
 * to itself.
 */
using BelneNor.PartialViews;
using Microsoft.Maui.Controls.Xaml;
using LabelSetupViews = BelneNor.PartialViews.LabelSetupViews;

namespace BelneNor.Pages.SetupPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WrapSetupPage : BaseSetupPage
{
    public WrapSetupPage(LabelSetupViews.WrapSetupView wrapSetupView) : base(wrapSetupView)
    {
        InitializeComponent();
        // XAML bindings on this page resolve against the page's own members.
        BindingContext = this;
    }
}

/*
 * Shows a label setup view inside a MAUI setup page, with a caption picked from the view model's
 * application type and an app bar color taken from application resources. The page binds to
 * itself, so its XAML reads DiscardChangesCommand, AppBarColor and CaptionText. On a back press
 * the page cleans up the view, then runs the discard command.
 */
using System.Windows.Input;
using BelneNor.Models;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Xaml;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages.SetupPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LabelSetupPage : BaseSetupPage
{
    private ICommand _discardChangesCommand;
    public ICommand DiscardChangesCommand
    {
        get => _discardChangesCommand;
        set
        {
            // Reassigning the same command raises no change notification.
            if (value == _discardChangesCommand)
            {
                return;
            }
            _discardChangesCommand = value;
            OnPropertyChanged(nameof(DiscardChangesCommand));
        }
    }

    public Color AppBarColor
    {
        // Uses the ELMLite resource key only when Common.IsELMLite is true.
        get => Common.IsELMLite ? (Color)Application.Current.Resources["ELMLiteAppBarColor"] : (Color)Application.Current.Resources["AppBarColor"];
    }

    public string CaptionText
    {
        get;
    }

    public LabelSetupPage(LabelSetupView labelSetupView) : base(labelSetupView)
    {
        InitializeComponent();

        // Any application type not listed here gets an empty caption.
        CaptionText = labelSetupView.Model.ApplicationType switch
        {
            AppDefaults.AppType.Tube => "LabelSetupPage_TubeSetup".Localize(),
            AppDefaults.AppType.CableWrapSleeve => "LabelSetupPage_SleeveSetup".Localize(),
            AppDefaults.AppType.Slide => "LabelSetupPage_SlideSetup".Localize(),
            AppDefaults.AppType.Vial => "LabelSetupPage_VialSetup".Localize(),
            AppDefaults.AppType.Custom => "LabelSetupPage_BlankSetup".Localize(),
            _ => string.Empty,
        };

        // CaptionText is already set at this point, so bindings read its final value, since it
        // raises no change notification.
        BindingContext = this;
    }

    public override void Cleanup()
    {
        ((LabelSetupView)SetupViewBase)?.Cleanup();
    }

    protected override bool OnBackButtonPressed()
    {
        ((LabelSetupView)SetupViewBase)?.Cleanup();

        // Returning true marks the back press as handled, which stops MAUI's default navigation
        // and leaves the next step to the command.
        DiscardChangesCommand.Execute(this);
        return true;
    }
}

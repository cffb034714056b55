/*
 * Shows the injected safety setup view without a navigation bar, binding to itself so an
 * externally set CloseCommand runs when the hardware back button is pressed.
 */
using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.PartialViews.LabelSetupViews;

namespace BelneNor.Pages;

public partial class SafetyLayoutPage : BaseContentPage
{
    private ICommand _closeCommand;

    public SafetyLayoutPage(SafetySetupView safetySetupView)
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
        SetupViewPlaceholder.Content = safetySetupView;
        BindingContext = this;
    }

    public ICommand CloseCommand
    {
        get
        {
            return _closeCommand;
        }
        set
        {
            if (_closeCommand == value) return;

            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    protected override bool OnBackButtonPressed()
    {
        base.OnBackButtonPressed();
        CloseCommand?.Execute(null);
        // Returning true consumes the back press, so leaving the page is up to CloseCommand; with
        // none set, nothing happens.
        return true;
    }
}

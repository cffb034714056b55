/*
 * A page that shows a label setup view and binds to its own CloseCommand and SetupViewBase
 * properties. Each setter raises a change notice only when the value actually changes. The back
 * button is routed to CloseCommand instead of default navigation.
 */
using BelneNor.BaseClasses;
using BelneNor.PartialViews.LabelSetupViews;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BelneNor.Pages.SetupPages;

public partial class BaseSetupPage : BaseContentPage
{
    private ICommand _closeCommand;
    public ICommand CloseCommand
    {
        get => _closeCommand;
        set
        {
            // Reference comparison, so assigning the same instance again does not raise a change
            // notice.
            if (_closeCommand == value) return;
            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }
    private LabelSetupViewBase _labelSetupViewBase;
    public LabelSetupViewBase SetupViewBase
    {
        get => _labelSetupViewBase;
        set
        {
            if (_labelSetupViewBase == value) return;
            _labelSetupViewBase = value;
            OnPropertyChanged(nameof(SetupViewBase));
        }
    }
    

    public BaseSetupPage(LabelSetupViewBase setupViewBase)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        SetupViewBase = setupViewBase;
        // Binding the page to itself lets the XAML bind directly to CloseCommand and
        // SetupViewBase.
        BindingContext = this;
    }
    /// <summary>
    /// Empty hook that subclasses may override to release resources.
    /// </summary>
    public virtual void Cleanup()
    {

    }

    protected override bool OnBackButtonPressed()
    {
        base.OnBackButtonPressed();
        CloseCommand?.Execute(null);
        // Returning true marks the back press as handled, so any closing happens only through
        // CloseCommand; if CloseCommand is null, the press does nothing.
        return true;
    }
}

using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Navigation;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using PE.Printing;
using CymeNia.Logging;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages;

/// <summary>
/// Edits the active pipe marker or arrow tape of a pipe marker file: the marker's property tabs
/// (pipe, symbol and advanced for a pipe marker; the arrow tape's own view for an arrow tape), the
/// secondary and tertiary legend texts typed in a text field, printing the marker, and the marker's deletion.
/// </summary>
public partial class PipemarkerEditorPage : global::BelneNor.BaseClasses.BaseContentPage
{
    private readonly PrintOptions _printOptions = new PrintOptions();
    private readonly PrinterStatusViewModel _printerStatusViewModel = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
    private ICommand _closeCommand;
    private ICommand _deleteCommand;
    private ICommand _printCommand;

    /// <summary>
    /// Raised with the marker that was deleted, so that the list of markers drops it too.
    /// </summary>
    public event EventHandler<ArrowAndPipeInstanceModelBase> PipemarkerDeletedEvent;

    public UsPipemarkerViewModel ViewModel { get; }

    public ICommand CloseCommand => _closeCommand ??= new Command(async () => await Common.CustomNavigation.PopAsync());

    public ICommand DeleteCommand => _deleteCommand ??= new Command(async () =>
    {
        var deletedPipemarker = ViewModel.ActiveArrowOrPipemarker;
        ViewModel.DeleteActivePipemarker();
        PipemarkerDeletedEvent?.Invoke(this, deletedPipemarker);
        await Common.CustomNavigation.PopAsync();
    });

    public ICommand PrintCommand => _printCommand ??= new AsyncCommand(OnPrintButtonTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error on print."));

    public PipemarkerEditorPage(UsPipemarkerViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        _printOptions.LabelCopies = ViewModel.Copies;
        BindingContext = this;

        if (ViewModel.ActiveArrowOrPipemarker is ArrowTapeInstanceModel)
        {
            AddTab("ArrowTape", new ArrowTapePropertiesView(ViewModel, _printOptions, SetCopies));
        }
        else
        {
            var advancedTab = new PipemarkerAdvancedPropertiesTab(ViewModel);
            advancedTab.BeginSecondaryTextEntryEvent += (_, text) => BeginTextEntry("SecondaryText", text, t => ViewModel.SecondaryText = t, true);
            advancedTab.BeginTertiaryTextEntryEvent += (_, text) => BeginTextEntry("TertiaryText", text, t => ViewModel.TertiaryText = t, false);

            AddTab("Pipe", new PipemarkerPipePropertiesTab(ViewModel, _printOptions, SetCopies));
            AddTab("Symbol", new PipemarkerSymbolPropertiesTab(ViewModel));
            AddTab("Advanced", advancedTab);
        }

        TabContent.Content = _tabs.First();

        // Its opener shows the spinner while the page is built, and the list or a tab while a marker is made or
        // changed: the one goes once the page is built, the other once the page is navigated to.
        Common.CustomNavigation.HideLoadingSpinner();
        Common.CustomNavigation.AfterNavigation += OnAfterNavigation;
    }

    private async void OnAfterNavigation(object sender, CustomNavigationEventArgs e)
    {
        if (e.ToPage == this)
            await Common.CustomNavigation.HideLoadingSpinner();
        else if (!Common.CustomNavigation.NavigationStack.Contains(this))
            Common.CustomNavigation.AfterNavigation -= OnAfterNavigation;
    }

    /// <summary>
    /// Prints the marker being edited, which the view model keeps as the design file's active design, as the other
    /// editors print theirs; with no printer connected it connects the selected one first, and tells the user, as the
    /// label editor does, when there is none to print on.
    /// </summary>
    private async Task OnPrintButtonTapped()
    {
        if (!_printerStatusViewModel.CanPrint && !await PrinterConnectionHelper.ConnectToPrinter(null))
        {
            await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_NoLongerAvailable".Localize(), "PrinterStatus_CannotConnect".Localize());
            return;
        }

        var printOptionsViewModel = new PrintOptionsViewModel(LabelDesignFile.Instance.UdfDesign.FirstSide.Clone(false),
            _printerStatusViewModel, AppDefaults.AppType.UsPipemarker.ToString())
        {
            PrintOptions = _printOptions.Clone()
        };
        await printOptionsViewModel.SendToPrinter(false);
    }

    private readonly List<View> _tabs = new();

    private void AddTab(string titleKey, View tab)
    {
        _tabs.Add(tab);
        TabButtons.Children.Add(new Button
        {
            Text = titleKey.Localize(),
            AutomationId = titleKey + "TabButton",
            Command = new Command(() => TabContent.Content = tab)
        });
    }

    /// <summary>
    /// The tabs' copies are the print options' copies; the tabs keep the marker's copies in step with them.
    /// </summary>
    private void SetCopies(int copies) => _printOptions.LabelCopies = copies;

    /// <summary>
    /// Shows a text field over the current tab, starting from the legend line's text; each change is
    /// written to the marker (as one undo step), and done brings the tab back.
    /// </summary>
    private void BeginTextEntry(string titleKey, string text, Action<string> setText, bool isSecondary)
    {
        var tab = TabContent.Content;
        var textInput = new PipemarkerTextInputView
        {
            EntryTitle = titleKey.Localize(),
            EntryText = text
        };

        ViewModel.BeginSecondaryOrTertiaryTextChangeForUndo(isSecondary);
        textInput.TextChangedEvent += (_, t) => setText(t);
        textInput.DoneEnteringTextEvent += (_, _) =>
        {
            ViewModel.EndSecondaryOrTertiaryTextChangeForUndo();
            TabContent.Content = tab;
        };

        TabContent.Content = textInput;
        textInput.SetFocusToInput();
    }
}

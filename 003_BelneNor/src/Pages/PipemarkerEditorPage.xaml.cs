using System.Windows.Input;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using PE.Printing;

namespace BelneNor.Pages;

/// <summary>
/// Edits the active pipe marker or arrow tape of a pipe marker file: the marker's property tabs
/// (pipe, symbol and advanced for a pipe marker; the arrow tape's own view for an arrow tape), the
/// secondary and tertiary legend texts typed in a text field, and the marker's deletion.
/// </summary>
public partial class PipemarkerEditorPage : global::BelneNor.BaseClasses.BaseContentPage
{
    private readonly PrintOptions _printOptions = new PrintOptions();
    private ICommand _closeCommand;
    private ICommand _deleteCommand;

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

    public PipemarkerEditorPage(UsPipemarkerViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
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

    private void SetCopies(int copies) => ViewModel.Copies = copies;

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

/*
 * Shows a spreadsheet tab's settings and routes taps on its rows. The constructor wraps the entity
 * in a SpreadsheetData model and gives that same model to a DelimiterView, so both share state.
 * Picker rows focus their own picker, while the delimiter row asks a subscriber to open the
 * prepared delimiter view.
 */
using BelneNor.Converters;
using BelneNor.Navigation;
using BelneNor.ViewModels;
using BelneNor.Templates;
using CymeNia.UDF;
using System.Windows.Input;
using BelneNor.ExtensionMethods;

namespace BelneNor.PartialViews;

public partial class SpreadsheetTabPropertyView : ContentView
{
	public SpreadsheetData SpreadsheetDataViewModel { get; }
    public DelimiterView DelimiterViewInstance { get; }

    /// <summary>
    /// Backing fields for commands created on first read and then reused, so each binding gets one
    /// instance.
    /// </summary>
    private ICommand _columnViewTappedCommand;
    private ICommand _sheetViewTappedCommand;
    private ICommand _delimiterTappedCommand;
    private ICommand _startRowViewTappedCommand;
    private ICommand _endRowViewTappedCommand;
    private ICommand _orderViewTappedCommand;

    /// <summary>
    /// Raised to open a drawer view that shows the delimiter options.
    /// </summary>
    public event EventHandler<AdvanceDrawerEventArgs> AdvanceToDelimiterView;

	public ICommand ColumnViewTappedCommand => _columnViewTappedCommand ??= new Command(OnPickerViewTapped);

    public ICommand SheetViewTappedCommand => _sheetViewTappedCommand ??= new Command(OnPickerViewTapped);

    public ICommand DelimiterTappedCommand => _delimiterTappedCommand ??= new Command(OnDelimiterTapped);

    public ICommand StartRowViewTappedCommand => _startRowViewTappedCommand ??= new Command(OnPickerViewTapped);

    public ICommand EndRowViewTappedCommand => _endRowViewTappedCommand ??= new Command(OnPickerViewTapped);

    public ICommand OrderViewTappedCommand => _orderViewTappedCommand ??= new Command(OnPickerViewTapped);

    public SpreadsheetTabPropertyView(EntityBase entity)
	{
		SpreadsheetDataViewModel = new SpreadsheetData(entity);
        DelimiterViewInstance = new DelimiterView(SpreadsheetDataViewModel);

        InitializeComponent();
        BindingContext = this; // needed for the commands
        NavigationPage.SetBackButtonTitle(this, "Back".Localize());
    }

    /// <summary>
    /// Shared by five picker-row commands; the command parameter must be the tapped
    /// SettingsPickerView, and any other value is ignored.
    /// </summary>
    private void OnPickerViewTapped(object sender)
    {
        if (sender is SettingsPickerView pickerView)
        {
            pickerView.SetFocusToPicker();
        }
    }

    /// <summary>
    /// With no subscriber the tap does nothing; every tap passes the same DelimiterView instance.
    /// </summary>
    private void OnDelimiterTapped() => AdvanceToDelimiterView?.Invoke(this, new AdvanceDrawerEventArgs(DelimiterViewInstance));
}

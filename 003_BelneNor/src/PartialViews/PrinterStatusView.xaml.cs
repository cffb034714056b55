/*
 * A partial view that shows the printer connection status and, beneath it, print options for the
 * current label design: range, cut, copies, advanced settings, preview, print and store. Each
 * command is built on first read and kept in its backing field. Async commands send their
 * exceptions to ProxyLogger instead of letting them escape. The constructor seeds PrintOptions
 * from the persisted settings of the label design singleton and subscribes to the view model, so
 * that connection changes re-raise every visibility property. Print, preview and store actions
 * come from the host as delegates.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.PrinterServices;
using PE.Printing;
using CymeNia.Common;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

public partial class PrinterStatusView : ContentView
{
    /// <summary>
    /// Bounds applied by SetLabelCopies, so the copy count always lands in 1 to 500 inclusive.
    /// </summary>
    const int _minNumberOfCopies = 1;
    const int _maxNumberOfCopies = 500;
    /// <summary>
    /// Assigned once in the constructor and read lazily by the print, preview and store commands; a
    /// null delegate becomes a no-op task.
    /// </summary>
    readonly Func<Task> _printPreviewDelegate;
    readonly Func<Task> _printDelegate;
    readonly Func<Task> _storeOnPrinterDelegate;
    /// <summary>
    /// Set when the details page is pushed; while true, OnSizeAllocated stops raising
    /// LayoutRequiredEvent.
    /// </summary>
    bool _showingDetails;

    /// <summary>
    /// Raised from OnSizeAllocated once the view has a real size and the details page is not
    /// showing.
    /// </summary>
    public event EventHandler LayoutRequiredEvent;

    public PrinterStatusViewModel ViewModel { get; }

    /// <summary>
    /// CanExecute follows IsChangePrinterAllowed, so the printer menu opens only when more than one
    /// printer is saved.
    /// </summary>
    public ICommand PrinterNameTappedCommand
        => _printerNameTappedCommand ??= new Command(OnShowMenu, () => IsChangePrinterAllowed);

    public ICommand PopupMenuBackgroundTappedCommand
        => _popupMenuBackgroundTappedCommand ??= new Command(OnHideMenu);
    ICommand _printerNameTappedCommand;
    ICommand _popupMenuBackgroundTappedCommand;

    /// <summary>
    /// Using ??= returns the same command instance on every read, so bindings that read the
    /// property repeatedly share one command.
    /// </summary>
    public ICommand AboutTappedCommand
        => _aboutTappedCommand ??= new AsyncCommand(OnAboutTapped, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on About in printer status view.");
        });
    ICommand _aboutTappedCommand;

    public ICommand PrinterSettingsTappedCommand
        => _printerSettingsTappedCommand ??= new AsyncCommand(OnShowPrinterSettings, onException: ex =>
        {
            ProxyLogger.Instance.Error(ex);
        });
    ICommand _printerSettingsTappedCommand;

    public ICommand NavigatePrinterStatusDetailsTappedCommand
        => _navigatePrinterStatusDetailsTappedCommand ??= new AsyncCommand(async () =>
        {
            // Taps are ignored while disconnected; any other status, Connecting included, opens
            // the details page.
            if (ViewModel.PrinterStatusDetails.CurrentStatus != PrinterStatusDetailsModel.PrinterStatus.Disconnected)
            {
                // Navigation touches the UI, so it is marshalled to the main thread.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await ShowPrinterStatusDetailsView();
                });
            }
        },
        onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to navigate to printer status details.");
        });
    ICommand _navigatePrinterStatusDetailsTappedCommand;

    public ICommand ReconnectPrinterTappedCommand
        => _reconnectPrinterTappedCommand ??= new AsyncCommand(async () => await MainThread.InvokeOnMainThreadAsync(async () => await ReconnectToPrinter()), onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to reconnect to the printer.");
        });
    ICommand _reconnectPrinterTappedCommand;

    public ICommand NavigateToPrinterSetup
        => _navigateToPrinterSetup ??= new AsyncCommand(async () => await MainThread.InvokeOnMainThreadAsync(async () => await NavigateToPrinterPage()), onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to setup a printer.");
        });
    ICommand _navigateToPrinterSetup;

    public ICommand PrintRangeCommand
        => _printRangeCommand ??= new AsyncCommand(OnUpdatePrintRange, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to change print range.");
        });
    ICommand _printRangeCommand;
    public ICommand CutOptionsCommand
        => _cutOptionsCommand ??= new AsyncCommand(OnChooseCutOptions, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error on tapping cut option.");
        });
    ICommand _cutOptionsCommand;

    public ICommand CopiesUpTappedCommand
        => _copiesUpTappedCommand ??= new Command(() =>
        {
            // The value is passed unclamped and SetLabelCopies bounds it: at 500, up gives 501,
            // which is clamped back to 500.
            SetLabelCopies(PrintOptions.LabelCopies + 1);
        });
    ICommand _copiesUpTappedCommand;

    public ICommand CopiesDownTappedCommand
        => _copiesDownTappedCommand ??= new Command(() =>
        {
            // At 1, down gives 0, which SetLabelCopies raises back to 1.
            SetLabelCopies(PrintOptions.LabelCopies - 1);
        });
    ICommand _copiesDownTappedCommand;

    public ICommand CopiesTappedCommand
        => _copiesTappedCommand ??= new AsyncCommand(OnCopiesTapped, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on print copies.");
        });
    ICommand _copiesTappedCommand;

    public ICommand OptionsTappedCommand
        => _optionsTappedCommand ??= new AsyncCommand(OnOptionsTapped, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on print options.");
        });
    ICommand _optionsTappedCommand;

    public ICommand PrintPreviewTappedCommand
        => _printPreviewTappedCommand ??= new AsyncCommand(_printPreviewDelegate ?? (() => Task.CompletedTask), onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on print preview option.");
        });
    ICommand _printPreviewTappedCommand;

    public ICommand PrintCommand
        => _printCommand ??= new AsyncCommand(_printDelegate ?? (() => Task.CompletedTask), onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to print from printer status view.");
        });
    ICommand _printCommand;

    public ICommand StoreOnPrinterCommand
        => _storeOnPrinterCommand ??= new AsyncCommand(_storeOnPrinterDelegate ?? (() => Task.CompletedTask), onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to store from printer status view.");
        });
    ICommand _storeOnPrinterCommand;

    public ICommand SetAutoShutoffCommand
        => _setAutoShutoffCommand ??= new AsyncCommand(OnSetAutoShutoff, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to set auto shutoff for printer.");
        });
    ICommand _setAutoShutoffCommand;

    public PrintOptions PrintOptions { get; }
    public bool IsPromptAtPrint => LabelDesignFile.Instance.IsPromptAtPrint();
    public string PrintRange => PrintOptions.PrintRangeString;
    public bool IsChangePrinterAllowed => AppSettings.PrinterInformationList.Count > 1;
    /// <summary>
    /// Shown for a model string containing "M211" (a case-sensitive match) or when Common.IsELMLite
    /// is set; a null ViewModel hides it.
    /// </summary>
    public bool ShowPrinterSettings => ViewModel is not null &&
                                       ((ViewModel.PrinterModel is not null && ViewModel.PrinterModel.Contains("M211")) || Common.IsELMLite);
    /// <summary>
    /// The null-conditional chain makes a missing ViewModel or status details read as not
    /// connected. Warning and Error still count as connected, while Connecting and Disconnected do
    /// not.
    /// </summary>
    public bool IsConnectedToPrinter => ViewModel?.PrinterStatusDetails?.CurrentStatus
                                        is PrinterStatusDetailsModel.PrinterStatus.Connected
                                        or PrinterStatusDetailsModel.PrinterStatus.Warning
                                        or PrinterStatusDetailsModel.PrinterStatus.Error;
    public bool NumberOfCopiesChanged { get; private set; }
    public bool CanPrint => ViewModel.CanPrint;
    public string PreviewLabelsCountText
    {
        get
        {
            // With ranges chosen, the range totals are used. For all labels, it is copies times
            // the labels on the first side: 3 copies of a 4-label design gives 12. With no design
            // loaded the count is 0.
            int numLabels = PrintOptions.LabelsToPrint switch
            {
                not LabelsToPrint.AllLabels => PrintOptions.RangeTotals,
                _ => PrintOptions.LabelCopies * (LabelDesignFile.Instance.UdfDesign?.FirstSide?.LabelContents?.Count ?? 0)
            };

            // Both 0 and 1 use the singular text.
            if (numLabels <= 1)
            {
                return $"{numLabels} {StringExtensions.Localize("SequencePropertyView_LabelSingular")}";
            }
            else
            {
                return $"{numLabels} {StringExtensions.Localize("SequencePropertyView_LabelsPlural")}";
            }
        }
    }

    PrintOptionsVisibility _displayPrintOptions = PrintOptionsVisibility.All;
    public PrintOptionsVisibility DisplayPrintOptions
    {
        get => _displayPrintOptions;
        set
        {
            // Skips the notifications when the value does not change.
            if (_displayPrintOptions == value)
            {
                return;
            }

            _displayPrintOptions = value;

            // Each Display property below is computed from this value, so all of them are
            // re-raised for the bindings to refresh.
            OnPropertyChanged(nameof(DisplayPrintOptions));
            OnPropertyChanged(nameof(DisplayPrintOptionsSeparator));
            OnPropertyChanged(nameof(DisplayLabelRanges));
            OnPropertyChanged(nameof(DisplayCutOptions));
            OnPropertyChanged(nameof(DisplayCopiesOption));
            OnPropertyChanged(nameof(DisplayAdvancedOptions));
            OnPropertyChanged(nameof(DisplayPrintPreviewOption));
            OnPropertyChanged(nameof(DispalyAutoPrint));
        }
    }

    /// <summary>
    /// Every Display property also requires a connected printer, so the option rows disappear when
    /// the connection drops.
    /// </summary>
    public bool DisplayPrintOptionsSeparator
        => DisplayPrintOptions != PrintOptionsVisibility.None && IsConnectedToPrinter;

    /// <summary>
    /// The visibility value is tested as flags, so one value can turn on several rows at once.
    /// </summary>
    public bool DisplayLabelRanges
        => DisplayPrintOptions.HasFlag(PrintOptionsVisibility.LabelRanges) && IsConnectedToPrinter;

    public bool DisplayCutOptions
        => DisplayPrintOptions.HasFlag(PrintOptionsVisibility.CutOptions) && IsConnectedToPrinter;

    public bool DisplayCopiesOption
        => DisplayPrintOptions.HasFlag(PrintOptionsVisibility.Copies) && IsConnectedToPrinter;

    /// <summary>
    /// The advanced row appears when any one of print position, collated or mirror is enabled.
    /// </summary>
    public bool DisplayAdvancedOptions => (DisplayPrintOptions.HasFlag(PrintOptionsVisibility.PrintPosition) ||
        DisplayPrintOptions.HasFlag(PrintOptionsVisibility.Collated) ||
        DisplayPrintOptions.HasFlag(PrintOptionsVisibility.Mirror)) && IsConnectedToPrinter;

    public bool DisplayPrintPreviewOption
        => DisplayPrintOptions.HasFlag(PrintOptionsVisibility.PrintPreview) && IsConnectedToPrinter;

    /// <summary>
    /// Depends only on the barcode helper's connection and the printer connection, not on
    /// DisplayPrintOptions.
    /// </summary>
    public bool DispalyAutoPrint => NordicBarcodeHelper.IsConnected && IsConnectedToPrinter;

    public string CutOptionText
    {
        get
        {
            // Using the printer's own settings overrides whatever cut option is stored.
            if (PrintOptions.PostPrintUsePrinterSettings)
            {
                return StringExtensions.Localize("PrintCutOptions_UsePrinterSettings");
            }

            switch (PrintOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.AfterLabel:
                    return StringExtensions.Localize("PrintOptions_CuttingOptions_EndOfLabel");
                case EndOfJobCutOption.AtEndOfJob:
                    return StringExtensions.Localize("PrintCutOptions_EndOfJob");
                case EndOfJobCutOption.Never:
                    return StringExtensions.Localize("PrintCutOptions_Never");
                case EndOfJobCutOption.AfterXLabels:
                    // Appends the row count, so a value of 5 shows the localized text followed by
                    // ": 5".
                    return $"{StringExtensions.Localize("PrintCutOptions_CutAfterRows")}: {PrintOptions.PostPrintCutAfterRowValue}";
                default:
                    // Any other enum value makes the getter throw.
                    throw new ArgumentException("Unexpected enum cut value.");
            }
        }
    }

    public PrinterStatusView(PrintOptionsVisibility displayPrintOptions, 
        PrinterStatusViewModel viewModel, 
        Func<Task> printPositionTapped = null,
        Func<Task> printButtonTapped = null,
        Func<Task> storeTapped = null)
	{
		// Must run first, since the named elements used below (StatusLayout, PrinterStackLayout,
		// the popup menu) are created here.
		InitializeComponent();

        // Set before ViewModel is assigned; the Display getters tolerate this because
        // IsConnectedToPrinter reads ViewModel null-safely.
        DisplayPrintOptions = displayPrintOptions;
        ViewModel = viewModel;
        // Handle when the print setting views need to show, hide, or enable / disable buttons solely on print status change
        ViewModel.PrinterConnectionStatusChangedEvent += (s, e) => 
        {
            // Repeats the setter's notifications and adds IsConnectedToPrinter and CanPrint, which
            // also depend on the connection status.
            OnPropertyChanged(nameof(IsConnectedToPrinter));
            OnPropertyChanged(nameof(DisplayPrintOptions));
            OnPropertyChanged(nameof(DisplayPrintOptionsSeparator));
            OnPropertyChanged(nameof(DisplayLabelRanges));
            OnPropertyChanged(nameof(DisplayCutOptions));
            OnPropertyChanged(nameof(DisplayCopiesOption));
            OnPropertyChanged(nameof(DisplayAdvancedOptions));
            OnPropertyChanged(nameof(DisplayPrintPreviewOption));
            OnPropertyChanged(nameof(CanPrint));
            OnPropertyChanged(nameof(DispalyAutoPrint));
        };
        ViewModel.PropertyChanged += OnPrinterStatusViewModelPropertyChanged;
        // The range text starts as "all labels", matching the default LabelsToPrint that
        // UpdatePrintOptionsBasedOnDesignChange compares against.
        PrintOptions = new()
        {
            // In the long term we may want to move this to a shared place, but at the moment these are UI only concerns
            // based on what the UI developer wants to show and what the default label range should be.

            EndOfJobCutOption = LabelDesignFile.Instance.PersistedCutOption,
            PostPrintCutAfterRowValue = LabelDesignFile.Instance.PersistedCutAfterRowValue,
            PostPrintUsePrinterSettings = LabelDesignFile.Instance.PersistedUsePrinterSettings,
            LabelPartInfo = ViewModel.LabelPartInfo,
            CopiesToPrint = CopiesToPrint.UserLabelCopies,
            LabelCopies = LabelDesignFile.Instance.NumberLabelCopies,
            PrintAdjustmentHorizontal = LabelDesignFile.Instance.PersistedPrintAdjustment.X,
            PrintAdjustmentVertical = LabelDesignFile.Instance.PersistedPrintAdjustment.Y,
            PrintRangeString = StringExtensions.Localize("PrintOptions_AllLabelsText")
        };

        // Subscribed after the initializer has run, so seeding the initial values does not trigger
        // the handler.
        PrintOptions.PropertyChanged += OnPrintOptionsPropertyChanged;
        _printPreviewDelegate = printPositionTapped;
        _printDelegate = printButtonTapped;
        _storeOnPrinterDelegate = storeTapped;

        // Lists every saved printer except the selected one.
        InitializePrintersPopupMenu();

        StatusLayout.Content = BuildStatusLayout();

        // Set last so the XAML bindings resolve against this view's own properties and commands
        // once everything above is ready.
        BindingContext = this;
    }

    /// <summary>
    /// Keeps the chosen print ranges valid after the design changes. If any range ends past the
    /// current label count, all ranges are dropped and printing returns to all labels. For example,
    /// a range ending at label 10 on a design that now has 8 labels triggers the reset. The range
    /// text and label count are re-raised in either case.
    /// </summary>
    public void UpdatePrintOptionsBasedOnDesignChange()
    {
        int totalLabelsCount = LabelDesignFile.Instance.UdfDesign?.FirstSide?.LabelContents?.Count ?? 0;
        // If print range is not all
        if (PrintOptions.LabelsToPrint != LabelsToPrint.AllLabels &&
            PrintOptions.PrintRanges.Any(p => p.EndLabel > totalLabelsCount))
        {
            // Let's reset print range to all, so we won't crash
            PrintOptions.PrintRanges.Clear();
            // Back to all labels; the text is reset to match.
            PrintOptions.LabelsToPrint = LabelsToPrint.AllLabels;
            PrintOptions.PrintRangeString = StringExtensions.Localize("PrintOptions_AllLabelsText");
        }

        // Raised even when nothing was reset, because the label count may have changed with the
        // design.
        OnPropertyChanged(nameof(PrintRange));
        OnPropertyChanged(nameof(PreviewLabelsCountText));
    }

    /// <summary>
    /// Assigns the value first and then clamps it, so 0 becomes 1 and 600 becomes 500.
    /// </summary>
    public void SetLabelCopies(int copies)
    {
        PrintOptions.LabelCopies = copies;

        // Ensure that the number of copies isn't below our min or above our max
        if (PrintOptions.LabelCopies < _minNumberOfCopies)
        {
            PrintOptions.LabelCopies = _minNumberOfCopies;
        }

        if (PrintOptions.LabelCopies > _maxNumberOfCopies)
        {
            PrintOptions.LabelCopies = _maxNumberOfCopies;
        }

        // Need to update all print ranges
        foreach (PrintRange range in PrintOptions.PrintRanges)
        {
            // Every range is given the clamped count so that range totals stay consistent with it.
            range.LabelCopies = PrintOptions.LabelCopies;
        }

        // Once set, this flag stays true; nothing here clears it.
        NumberOfCopiesChanged = true;

        OnPropertyChanged(nameof(PreviewLabelsCountText));

        // The cut options are refreshed after the copy count changes.
        UpdateAvailableCutOptions();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Sizes of -1 mean the view has not been laid out yet, so no layout is requested then.
        if (width > -1 && height > -1 && !_showingDetails)
        {
            LayoutRequiredEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    async Task ShowPrinterStatusDetailsView()
    {
        // Set before the push so that size changes caused by the navigation do not raise
        // LayoutRequiredEvent.
        _showingDetails = true;

        var page = new PrinterStatusDetailsPage(ViewModel);
        await Common.CustomNavigation.PushAsync(page, null, true);
    }

    async Task ReconnectToPrinter(PrinterInformation printer = null)
    {
        // When no printer is passed, the selected printer is used; if none is selected, nothing
        // happens.
        printer ??= AppSettings.SelectedPrinterInformation;

        if (printer is null)
        {
            return;
        }

        // Monitoring is stopped before the status is replaced and the new connection starts.
        await PrinterConnectionHelper.StopMonitoringPrinter(printer);

        // A new status object is assigned instead of being edited in place, so bindings see
        // Connecting before the connection attempt is awaited.
        ViewModel.PrinterStatusDetails = new()
        {
            CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting,
            IsAeppPrinter = false,
            MessageTitle = StringExtensions.Localize("PrinterStatus_Connecting"),
        };

        await PrinterConnectionHelper.ConnectToPrinter(printer, false, true, printer.IsPiclEnabled, false, false);
    }

    void OnShowMenu()
    {
        // The background and the menu are shown together; a tap on the background hides both
        // through PopupMenuBackgroundTappedCommand.
        PopupMenuBackground.IsVisible = true;
        PopupMenu.IsVisible = true;
    }

    void OnHideMenu()
    {
        PopupMenuBackground.IsVisible = false;
        PopupMenu.IsVisible = false;
    }

    void InitializePrintersPopupMenu()
    {
        // Cleared first so that calling this again rebuilds the list instead of adding duplicates.
        PrinterStackLayout.Children.Clear();

        // Printers are matched by Name. With no selected printer, the null-conditional yields null
        // and every printer with a non-null name is listed.
        var printerInfoList = AppSettings.PrinterInformationList
            .Where(p => p.Name != AppSettings.SelectedPrinterInformation?.Name);

        foreach (PrinterInformation printerInfo in printerInfoList)
        {
            var printerNameLabel = new Label
            {
                Text = printerInfo.Name,
                Style = (Style)Application.Current.Resources["BlackTextLabelFontSizeStyle"],
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Each label gets its own tap command, with its PrinterInformation as the parameter
            // for OnPrinterSelected.
            printerNameLabel.GestureRecognizers
                .Add(new TapGestureRecognizer
                {
                    Command = new Command(OnPrinterSelected),
                    CommandParameter = printerInfo
                });

            PrinterStackLayout.Children.Add(printerNameLabel);
        }
    }
}

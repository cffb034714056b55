/*
 * Shows a print preview for a label design alongside printer status, and provides the page's back
 * and print commands. The constructor subscribes to the printer status view model's connection
 * event and places a PrintPreviewView in PrintPreview. Showing a preview, printing and unhooking
 * are all forwarded to that view. On the first appearance, a timer polls until the printer leaves
 * the Connecting state and then logs that state as analytics. Back, whether from the command or
 * the hardware button, removes the handlers before the page is popped.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Helpers;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System.Windows.Input;
using static BelneNor.Models.PrinterStatusDetailsModel;

namespace BelneNor.Pages;

public partial class PrintOptionsPage : BaseContentPage
{
    private ICommand _backCommand;
    private ICommand _printCommand;
    private bool _logAnalyticsOnNavigateToPage;
    private bool _printerConnected;
    private bool _showBackArrowButton = true;
    private readonly PrinterStatusViewModel _printerStatusViewModel;

    /// <summary>
    /// The command is created once on first access. Its exceptions go to the logger instead of
    /// propagating, and continueOnCapturedContext false lets code after its awaits run off the UI
    /// thread.
    /// </summary>
    public ICommand BackCommand =>
        _backCommand ??= new AsyncCommand(OnBack, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error on back command.");
        }, continueOnCapturedContext: false);

    public ICommand PrintCommand =>
        _printCommand ??= new AsyncCommand(OnPrint, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error on print.");
        }, continueOnCapturedContext: false);

    /// <summary>
    /// This value is read from the view model each time rather than stored, so
    /// OnPrinterConnectionChanged raises PropertyChanged to make bindings read it again.
    /// </summary>
    public bool CanPrint => _printerStatusViewModel.CanPrint;

    public bool ShowBackArrowButton
    {
        get => _showBackArrowButton;
        set
        {
            // PropertyChanged is raised only when the value actually changes.
            if (_showBackArrowButton != value)
            {
                _showBackArrowButton = value;
                OnPropertyChanged(nameof(ShowBackArrowButton));
            }
        }
    }

    public PrintOptionsPage(PrintOptionsViewModel viewModel, PrinterStatusViewModel printerStatusViewModel, PrinterStatusView printerStatusView)
    {
        InitializeComponent();
        _printerStatusViewModel = printerStatusViewModel;
        _printerStatusViewModel.PrinterConnectionStatusChangedEvent += OnPrinterConnectionChanged;
        var printPreviewView = new PrintPreviewView(viewModel, printerStatusViewModel, false, true, printerStatusView, null);
        PrintPreview.Content = printPreviewView;

        NavigationPage.SetHasNavigationBar(this, false);
        // The page is its own binding context, so the XAML binds to this page's commands and
        // properties, not to the view model passed in.
        BindingContext = this;
        // This flag limits the analytics logging to the first OnAppearing; it is cleared when the
        // timer starts.
        _logAnalyticsOnNavigateToPage = true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The load is not awaited, so OnAppearing returns without waiting for it.
        Task.Run(async () =>
        {
            await _printerStatusViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true);
        });

        if (_logAnalyticsOnNavigateToPage)
        {
            _logAnalyticsOnNavigateToPage = false;
            // The timer fires every 5 ms for as long as the callback returns true.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), LogOnAppearingAnalytics);
        }
    }

    private bool LogOnAppearingAnalytics()
    {
        // While the status is still Connecting, returning true keeps the timer polling until a
        // settled status can be logged.
        if (_printerStatusViewModel?.PrinterStatusDetails?.CurrentStatus == PrinterStatus.Connecting)
        {
            return true;
        }

        AnalyticsHelper.TryLogAnalytics(() =>
        {
            // Any status not listed below is logged with this empty label.
            var printerReadyState = string.Empty;
            switch (_printerStatusViewModel.PrinterStatusDetails.CurrentStatus)
            {
                case PrinterStatus.Connected:
                    printerReadyState = $"Printer Ready";
                    break;
                case PrinterStatus.Warning:
                    printerReadyState = $"Printer Warning";
                    break;
                case PrinterStatus.Error:
                    printerReadyState = $"Printer Error";
                    break;
                case PrinterStatus.NoPrinter:
                    printerReadyState = $"Printer Not Set";
                    break;
                case PrinterStatus.Disconnected:
                    printerReadyState = $"Printer Disconnected";
                    break;
            }

            Common.Analytics?.LogEvent("Printing", "Printer Status", printerReadyState);
        });

        return false;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Common.CustomNavigation.DismissSnackbarMessage();
    }

    public void ShowPrintPreview(Design design, LabelPartInfo partInfo, bool matchZoneHeightForContinuousParts)
    {
        if (PrintPreview != null)
        {
            (PrintPreview.Content as PrintPreviewView)?.ShowPrintPreview(design, partInfo, matchZoneHeightForContinuousParts);
        }
    }

    private async Task OnBack()
    {
        // The handlers are removed before the pop, so the view model's event no longer calls back
        // into a page that has been removed.
        UnhookMessages();
        await Common.CustomNavigation.PopAsync();
    }

    private void UnhookMessages()
    {
        if (PrintPreview != null)
        {
            (PrintPreview.Content as PrintPreviewView)?.UnhookMessages();
        }
        _printerStatusViewModel.PrinterConnectionStatusChangedEvent -= OnPrinterConnectionChanged;
    }

    /// <summary>
    /// Returning true consumes the hardware back press; the back command detaches the handlers
    /// and pops the page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        BackCommand.Execute(null);
        return true;
    }

    private async Task OnPrint()
    {
        if (PrintPreview == null)
        {
            return;
        }

        // When printing is already possible, the preview prints straight away.
        if (CanPrint)
        {
            (PrintPreview.Content as PrintPreviewView)?.OnPrint();
        }
        else
        {
            // Otherwise a connection is attempted first. CanPrint is checked again afterwards,
            // because a successful connection alone does not guarantee that printing is allowed.
            _printerConnected = await PrinterConnectionHelper.ConnectToPrinter(null);
            if (_printerConnected && CanPrint)
            {
                (PrintPreview.Content as PrintPreviewView)?.OnPrint();
            }
        }
    }

    private void OnPrinterConnectionChanged(object sender, PrinterStatus e)
    {
        // The new status argument is not used; raising the notification is enough to refresh
        // anything bound to CanPrint.
        OnPropertyChanged(nameof(CanPrint));
    }
}

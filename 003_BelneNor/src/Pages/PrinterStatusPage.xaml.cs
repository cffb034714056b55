/*
 * Shows the selected printer's status and lets the user open details, about, auto shutoff or
 * settings pages, and rename, reconnect or forget the printer. The page is its own binding
 * context. Its commands are created on first use, and failures in most of them are logged rather
 * than rethrown. Printer work goes to PrinterConnectionHelper and printer data to the view model.
 * While visible, the page listens to ConnectedToPrinterEvent and the view model's events, and it
 * unsubscribes on disappearing.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using CymeNia.Logging;
using PE.PrinterServices;
using StringExtensions = BelneNor.ExtensionMethods.StringExtensions;

namespace BelneNor.Pages;

public partial class PrinterStatusPage : BaseContentPage
{
    /// <summary>
    /// Taps while the printer is Disconnected do nothing, with no message to the user.
    /// </summary>
    public ICommand NavigatePrinterStatusDetailsTapped => 
        _navigatePrinterStatusDetailsTapped ??= new AsyncCommand( async () =>
        {
            if (ViewModel.PrinterStatusDetails.CurrentStatus != PrinterStatusDetailsModel.PrinterStatus.Disconnected)
            {
                await ShowPrinterStatusDetailsView();
            }
        });

    /// <summary>
    /// Each command is built once and cached in its backing field, so bindings always get the same
    /// instance.
    /// </summary>
    public ICommand ReconnectPrinterTapped =>
        _reconnectPrinterTapped ??= new AsyncCommand(ReconnectToPrinter,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to reconnect to printer.");
            });

    public ICommand AboutTapped => 
        _aboutTapped ??= new AsyncCommand(OnAboutTapped,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on About in printer status view.");
            });

    public ICommand SetAutoShutoffCommand => 
        _setAutoShutoffCommand ??= new AsyncCommand(OnSetAutoShutoff,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to set auto shutoff for printer.");
            });

    public ICommand RenameTapped =>
        _renameCommand ??= new AsyncCommand(EditName,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rename printer.");
            });

    public ICommand PrinterSettingsTapped =>
        _printerSettingsTappedCommand ??= new AsyncCommand(OnShowPrinterSettings,
            onException: ex =>
            {
                // This is the only command that logs the exception without the page type and a
                // message.
                ProxyLogger.Instance.Error(ex);
            });

    public ICommand ForgetTapped =>
        _forgetTapped ??= new AsyncCommand(ForgetPrinter,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to forget printer.");
            });

    private ICommand _navigatePrinterStatusDetailsTapped;
    private ICommand _reconnectPrinterTapped;
    private ICommand _aboutTapped;
    private ICommand _setAutoShutoffCommand;
    private ICommand _renameCommand;
    private ICommand _printerSettingsTappedCommand;
    private ICommand _forgetTapped;

    private string _printerName;

    public string PrinterName
    {
        get { return _printerName; }
        private set
        {
            // PropertyChanged is raised only when the name really changes, using ordinal
            // comparison.
            if (!string.Equals(value, _printerName))
            {
                _printerName = value;
                OnPropertyChanged();
            }
        }
    }

    private PrinterInformation Printer { get; set; }

    private string _printerImageFile;

    public string PrinterImageFile
    {
        get => _printerImageFile;
        private set
        {
            if (!string.Equals(value, _printerImageFile))
            {
                _printerImageFile = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The colour is looked up in the application resources each time the property is read.
    /// </summary>
    public Color AppBackgroundColor => Common.IsELMLite
        ? ((Color)Application.Current.Resources["ELMLiteEditorBackgroundColor"])
        : ((Color)Application.Current.Resources["AppBackgroundColor"]);
    public PrinterStatusViewModel ViewModel { get; }

    /// <summary>
    /// The result is true for any model name containing "M211", or whenever IsELMLite is set. It is
    /// false if ViewModel is null.
    /// </summary>
    public bool ShowPrinterSettings => ViewModel is not null && ((ViewModel.PrinterModel is not null && ViewModel.PrinterModel.Contains("M211")) || Common.IsELMLite);

    public PrinterStatusPage(PrinterStatusViewModel viewModel, PrinterInformation printer)
    {
        ViewModel = viewModel;
        // The printer may be null, which leaves PrinterName null.
        PrinterName = printer?.Name;
        Printer = printer;

        InitializeComponent();

        // Binding to the page itself means the XAML reaches view-model data through the ViewModel
        // property.
        BindingContext = this;

        PrinterImageFile = ViewModel.PrinterImage;

        // A page that isn't visible when it is built subscribes right away instead of waiting for
        // OnAppearing.
        if (IsVisible == false)
        {
            DoAppearing();
        }
    }

    private async Task ShowPrinterStatusDetailsView()
    {
        var page = new PrinterStatusDetailsPage(ViewModel);
        await Common.CustomNavigation.PushAsync(page);
    }

    private async Task ReconnectToPrinter()
    {
        // The reload handler is detached before reconnecting, so reaching the printer again does
        // not call LoadViewModel from this page.
        PrinterConnectionHelper.ConnectedToPrinterEvent -= LoadViewModel;

        var selectedPrinter = AppSettings.SelectedPrinterInformation;

        if (selectedPrinter is not null)
        {
            // Monitoring stops before the status is replaced, so the UI shows the Connecting
            // loader while the connection is made.
            await PrinterConnectionHelper.StopMonitoringPrinter(selectedPrinter);

            // Show loader before connecting to printer
            ViewModel.PrinterStatusDetails = new PrinterStatusDetailsModel
            {
                CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting,
                IsAeppPrinter = false,
                MessageTitle = "PrinterStatus_Connecting".Localize()
            };

            await PrinterConnectionHelper.ConnectToPrinter(selectedPrinter,false, true, selectedPrinter.IsPiclEnabled);
        }
    }

    /// <summary>
    /// With no selected printer, nothing is subscribed, and OnDisappearing's removals then have
    /// nothing to undo.
    /// </summary>
    public void DoAppearing()
    {
        //don't need to load if there is no printer
        if (AppSettings.SelectedPrinterInformation is null)
            return;

        PrinterConnectionHelper.ConnectedToPrinterEvent += LoadViewModel;

        ViewModel.SubscribeToEvents();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        DoAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // These steps undo exactly what DoAppearing attached.
        PrinterConnectionHelper.ConnectedToPrinterEvent -= LoadViewModel;

        ViewModel.UnsubscribeFromEvents();
    }

    /// <summary>
    /// The handler is async void because it serves as an event handler. It detaches itself after
    /// the first load, so each subscription reloads the data at most once.
    /// </summary>
    private async void LoadViewModel(object sender, EventArgs e)
    {
        await ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true);

        PrinterConnectionHelper.ConnectedToPrinterEvent -= LoadViewModel;
    }

    private async Task OnAboutTapped()
    {
        var page = new PrinterStatusAboutPage(ViewModel);
        await Common.CustomNavigation.PushAsync(page);
    }

    private async Task OnSetAutoShutoff()
    {
        // The choices run from 5 to 30 minutes in steps of 5, starting from the current value. The
        // chosen interval comes back through ShutoffIntervalSelectedEvent.
        var page = new AutoShutoffTimePage(ViewModel.AutoShutoffTimeInMinutes, [5, 10, 15, 20, 25, 30]);
        page.ShutoffIntervalSelectedEvent += OnAutoShutoffIntervalSelected;
        await Common.CustomNavigation.PushAsync(page);
    }

    private async Task EditName()
    {
        // The rename popup starts with the current name, demands non-empty input and hands the
        // result to ChangeName.
        var popupVM = new EntryInputViewModel(
            "PrinterSetup_RenamePrinter".Localize(), 
            PrinterName, 
            ChangeName,
            Keyboard.Default, false, false, 25, false, false, null)
        {
            RequireInput = true
        };
        // In landscape (width greater than height), the popup gets a horizontal margin of 25 on
        // each side.
        if (Width > Height)
            await Common.CustomNavigation.OpenPopup(new EntryInputPopup(popupVM), new Thickness(25, 0));
        else
            await Common.CustomNavigation.OpenPopup(new EntryInputPopup(popupVM));
    }

    /// <summary>
    /// LoadViewModel is not awaited, so PrinterName is refreshed from Printer.Name before the
    /// reload has necessarily finished. The call also detaches the ConnectedToPrinterEvent handler.
    /// </summary>
    private async void ChangeName(string input)
    {
        await PrinterConnectionHelper.ChangePrinterName(Printer, input);
        LoadViewModel(null, null);
        PrinterName = Printer.Name;
    }

    private async Task ForgetPrinter()
    {
        // The confirmation is shown on the root page of the navigation stack. The prompt has the
        // printer name filled in.
        var result = await Navigation.NavigationStack.First().DisplayAlert(StringExtensions.Localize("PrinterOptions_ForgetTitle"),
            string.Format(StringExtensions.Localize("PrinterOptions_ForgetPrompt"), PrinterName), StringExtensions.Localize("FORGET"),
            StringExtensions.Localize("CANCEL"));

        if(result == true)
        {
            // This page is popped before the printer is forgotten, so it is no longer on screen
            // when the printer goes away.
            await Common.CustomNavigation.PopAsync();
            await PrinterConnectionHelper.ForgetPrinter(Printer, true);
        }
    }

    private async Task OnShowPrinterSettings()
    {
        var page = new PrinterSettingsPage();
        await Common.CustomNavigation.PushAsync(page);
    }

    protected override void OnSizeAllocated(double width, double height) {
        base.OnSizeAllocated(width, height);
        // The scroll area fills the space below the border, clamped at zero. For example, a height
        // of 800 with the border ending at 200 gives 600, while a height of 600 with the border
        // ending at 650 gives 0.
        var y = BoxViewBorder.Y + BoxViewBorder.Height;
        var selectorHeight = height - y;
        ScrollContent.HeightRequest = selectorHeight > 0 ? selectorHeight : 0;
    }
}

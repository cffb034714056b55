/*
 * Shows the user's saved printers and any Bluetooth LE printers found nearby that are not yet
 * saved. Tapping a saved printer selects it, starts monitoring it and opens its status page, and
 * its more-options action slides a panel up from the bottom. OnAppearing subscribes to
 * printer-forgotten and BLE-list-changed events, restarts the BLE scanner and loads both lists.
 * OnDisappearing unsubscribes and usually broadcasts a ReloadPrinterInformationMessage.
 * `_isNavigationTriggered` is set whenever this page pushes another page, so that broadcast is
 * skipped, and it is cleared again on appearing.
 */
using Microsoft.Maui.Devices;
using System.Linq;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.ViewModels;
using PE.MonitoringEngine.Protocol;
using PE.PrinterServices;
using CymeNia.Logging;
using Microsoft.Maui.Layouts;

namespace BelneNor.Pages;

public partial class PrintersPage : BaseContentPage
{
    /// <summary>
    /// StyleId given to the options panel; BottomSlideView finds the panel by this value, and
    /// HideAllSlideViews removes it the same way.
    /// </summary>
    private const string _bottomSlideViewStyleId = "BottomSlideView";

    /// <summary>
    /// Absolute panel height; the layout flags make X, Y and width proportional, so the panel is
    /// full width (1) but 216 units tall.
    /// </summary>
    private const double _printerOptionsDefaultPrinterHeight = 216;

    /// <summary>
    /// Last allocated page size, which OnSizeAllocated uses to detect a portrait/landscape flip.
    /// </summary>
    private double _width;
    private double _height;

    private bool _isNavigationTriggered;

    public const string ReloadPrinterInformationEventMessage = "ReloadPrinterInformation";

    private readonly Page? _pageToReturnToAfterAddingPrinter;

    private ICommand? _addCommand;
    private ICommand? _popupMenuBackgroundTappedCommand;

    private bool _hasPrinters;

    public PrintersPage(Page? pageToReturnToAfterAddingPrinter = null)
    {
        InitializeComponent();
        // Bindings in the XAML resolve against this page's own properties, such as AddCommand,
        // HasPrinters and BLEHeight.
        BindingContext = this;

        _pageToReturnToAfterAddingPrinter = pageToReturnToAfterAddingPrinter;
    }

    #region Properties

    /// <summary>
    /// Created once on first access; an exception thrown by AddPrinter is logged instead of
    /// propagating.
    /// </summary>
    public ICommand AddCommand => _addCommand ??=
        new AsyncAwaitBestPractices.MVVM.AsyncCommand(AddPrinter, onException: ex =>
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to add printer."));

    public ICommand PopupMenuBackgroundTappedCommand => _popupMenuBackgroundTappedCommand ??=
        new AsyncAwaitBestPractices.MVVM.AsyncCommand(HideAllSlideViews, onException: ex =>
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to hide slide views."));

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes, so the repeated true
    /// assignments in LoadAddedPrinters notify at most once.
    /// </summary>
    public bool HasPrinters
    {
        get => _hasPrinters;
        private set
        {
            if (_hasPrinters == value)
            {
                return;
            }
            _hasPrinters = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The getter also toggles the BLE container's visibility. With no child it returns 0. With a
    /// list height of 0 it hides the container and returns 10. With a list height of 300 it shows
    /// the container and returns 410.
    /// </summary>
    public double BLEHeight
    {
        // Represents the bottom padding.
        get
        {
            var paddingBottom = 0.0;
            if (BLEVerticalStackLayoutControl.Children.Count > 0)
            {
                if (BLEVerticalStackLayoutControl.Children[0] is BLEDiscoveredPrinterPreviewControl bleDiscoveredPrinterPreviewControl)
                {
                    if (bleDiscoveredPrinterPreviewControl.ListHeight == 0)
                    {
                        BLEVerticalStackLayoutControl.IsVisible = false;
                        return paddingBottom + 10;
                    }
                    BLEVerticalStackLayoutControl.IsVisible = true;
                    return bleDiscoveredPrinterPreviewControl.ListHeight + 110;
                }
            }

            return paddingBottom;
        }
    }

    public List<BleGenericPrinterInformation>? BLEPrinters { get; set; }

    /// <summary>
    /// Returns null when no child of MainLayout carries the panel StyleId, or when that child is
    /// not a ContentView.
    /// </summary>
    public ContentView? BottomSlideView
        => MainLayout.Children.FirstOrDefault(x => ((View)x).StyleId == _bottomSlideViewStyleId) as ContentView;

    #endregion

    #region Event Handlers

    private async Task AddPrinter()
    {
        // Set before the push so that OnDisappearing, which fires while leaving, does not
        // broadcast a reload.
        _isNavigationTriggered = true;

        var nextPage = new PrinterSetupPage(_pageToReturnToAfterAddingPrinter);
        nextPage.PrinterAddedEvent += OnPrinterAdded;
        await Common.CustomNavigation.PushAsync(nextPage);
    }

    private void OnPrinterAdded(object sender, EventArgs e)
    {
        // Load printers after the user has added a printer.
        LoadPrinters();
        Common.SetSelectedPrinterPartAndRibbonAsDefaultForSupportedApps();
    }

    /// <summary>
    /// Darkens the background, then builds the options panel hidden and adds it to MainLayout. It
    /// jumps the panel to the bottom edge (length 0), waits for the panel to be measured, and then
    /// slides it up by its own height. Example: layout height 800, Y 0 and panel height 216 animate
    /// it from 800 to 584 over 200 ms.
    /// </summary>
    private async void ShowPrinterOptions(object sender, EventArgs args)
    {
        if (sender is PrinterPreviewControl printerPreviewControl)
        {
            var popupMenuBackground = PopupMenuBackground;
            popupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
            popupMenuBackground.IsVisible = true;

            var bottomSlideView = new ContentView
            {
                BackgroundColor = Colors.White,
                StyleId = _bottomSlideViewStyleId
            };
            AbsoluteLayout.SetLayoutFlags(bottomSlideView,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(bottomSlideView,
                new Rect(x: 0, y: 0, width: 1, height: _printerOptionsDefaultPrinterHeight));
            bottomSlideView.Content = new PartialViews.PrinterOptionsView(printerPreviewControl, this);
            bottomSlideView.IsVisible = false;

            MainLayout.Children.Add(bottomSlideView);

            var startingPosition = MainLayout.Height + MainLayout.Y;
            bottomSlideView.IsVisible = true;
            await bottomSlideView.TranslateTo(x: 0, y: startingPosition, length: 0);

            // With the pre-decrement the loop waits at most 19 times 100 ms. If Height is still -1
            // after that, the target becomes layout bottom + 1.
            var tries = 20;
            while (bottomSlideView.Height == -1 && --tries > 0)
            {
                await Task.Delay(100);
            }

            // The view is now being shown. Change the position.
            // Make sure it's on the main thread.
            startingPosition = MainLayout.Height + MainLayout.Y - bottomSlideView.Height;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await bottomSlideView.TranslateTo(x: 0, y: startingPosition, length: 200,
                    easing: Easing.CubicOut);
            });
        }
    }

    /// <summary>
    /// Slides the panel back below the layout, then removes it. BottomSlideView is queried again
    /// after the await because it re-reads MainLayout's children. The background is reset and
    /// hidden even when no panel was open.
    /// </summary>
    public async Task HideAllSlideViews()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (BottomSlideView is not null)
            {
                var startingPosition = MainLayout.Height + MainLayout.Y;

                await BottomSlideView.TranslateTo(x: 0, y: startingPosition, length: 200,
                    easing: Easing.CubicOut);

                if (BottomSlideView is not null)
                {
                    MainLayout.Children.Remove(BottomSlideView);
                }
            }

            var popupMenuBackground = PopupMenuBackground;
            popupMenuBackground.Style = Application.Current.Resources["BoxViewTransparentBackgroundViewStyle"] as Style;
            popupMenuBackground.IsVisible = false;
        });
    }

    #endregion

    #region Methods

    public void LoadPrinters()
    {
        LoadAddedPrinters();

        LoadBLEPrinters();
    }

    /// <summary>
    /// Rebuilds the saved-printer list on the main thread. The descending sort on the boolean puts
    /// the selected printer first, and the rest follow by name. Example: names B, A and C with C
    /// selected give C, A, B.
    /// </summary>
    public void LoadAddedPrinters()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            VerticalStackLayoutControl.Children.Clear();

            var printerInformationList =
                AppSettings.PrinterInformationList.OrderByDescending(p =>
                        p.Name.Equals(AppSettings.SelectedPrinterInformation?.Name))
                    .ThenBy(p => p.Name)
                    .ToList();
            // Reset first so that an empty settings list leaves HasPrinters false.
            HasPrinters = false;
            foreach (var printerInformation in printerInformationList)
            {
                var printerPreviewControl = new PrinterPreviewControl(printerInformation, isRealisticImage: true);
                printerPreviewControl.TappedEvent += Printer_TappedEvent;
                printerPreviewControl.MoreOptionsEvent += ShowPrinterOptions;

                HasPrinters = true;
                VerticalStackLayoutControl.Children.Add(printerPreviewControl);
            }
        });
    }

    public void LoadBLEPrinters()
    {
        var printers = AppSettings.PrinterInformationList.OrderByDescending(p =>
                p.Name.Equals(AppSettings.SelectedPrinterInformation?.Name))
            .ThenBy(p => p.Name)
            .ToList();
        // Keeps only discovered printers whose InitialPrinterName does not match any saved
        // printer's InitialPrinterName after TrimEnd(".local.").
        BLEPrinters = BlePrinterDiscoveryHelper.Printers.Where(x => !printers.Select(y => y.InitialPrinterName.TrimEnd(".local.")).Contains(x.InitialPrinterName)).ToList();

        var verticalStackLayoutControlChild = BLEVerticalStackLayoutControl.OfType<BLEDiscoveredPrinterPreviewControl>()
            .FirstOrDefault();

        // The BLE control is removed only when there are no unsaved discovered printers and no
        // bonded devices. If bonded devices exist, the control is still shown even with an empty
        // list.
        if (BLEPrinters.Count == 0)
        {
            if (Common.BluetoothPrinterServices.BondedDevices.Count().Equals(0))
            {
                if (verticalStackLayoutControlChild is not null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        BLEVerticalStackLayoutControl.Children.Remove(verticalStackLayoutControlChild);
                        OnPropertyChanged(nameof(BLEHeight));
                    });
                }

                // Returns without touching HasPrinters, so its value comes from the saved-printer
                // load.
                return;
            }
        }

        HasPrinters = true;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (verticalStackLayoutControlChild is null)
            {
                // The control is created once and reused on later loads. After it adds a printer,
                // navigation pops back to HomePage.
                verticalStackLayoutControlChild = new BLEDiscoveredPrinterPreviewControl()
                {
                    ShowWhatsMyPrintersNameText = false,
                    PrinterAddedDelegate = async () =>
                    {
                        await Common.CustomNavigation
                            .PopToPageAsync(typeof(HomePage));
                    }
                };

                // If they added a BLE printer, that means that printer was shown in the list. So on the first element,
                // remove the BLE printer.
                if (BLEVerticalStackLayoutControl.Children.Count > 0)
                {
                    // Clears any other children so the new control is the first child, which is
                    // where BLEHeight looks for it.
                    BLEVerticalStackLayoutControl.Clear();
                }

                BLEVerticalStackLayoutControl.Children.Add(verticalStackLayoutControlChild);
            }

            // Loading runs fire-and-forget; failures are logged and do not stop the page.
            AsyncAwaitBestPractices.SafeFireAndForgetExtensions.SafeFireAndForget(
                verticalStackLayoutControlChild.LoadPrinters(BLEPrinters!),
                onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
                    "Error when attempting to load BLE printers."));

            // Bindings re-read BLEHeight, which also updates the container's visibility.
            OnPropertyChanged(nameof(BLEHeight));
        });
    }

    private void Printer_TappedEvent(object sender, EventArgs e)
    {
        // The tapped control is passed as the sender; errors from the async work are logged.
        AsyncAwaitBestPractices.SafeFireAndForgetExtensions.SafeFireAndForget(OnPrinterTapped(sender as PrinterPreviewControl), onException: ex =>
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to see printer details."));
    }

    private async Task OnPrinterTapped(PrinterPreviewControl? preview)
    {
        // Stays true only when a printer is already selected and it has the same DebugName as the
        // tapped one. In that case monitoring is left as it is.
        var isCurrentPrinterAndIdle = AppSettings.SelectedPrinterInformation != null;
        var currentPrinter = AppSettings.SelectedPrinterInformation;
        if (currentPrinter != null && currentPrinter.DebugName != preview.Printer.DebugName)
        {
            await PrinterConnectionHelper.StopMonitoringPrinter(currentPrinter);
            isCurrentPrinterAndIdle = false;
        }

        if (!isCurrentPrinterAndIdle)
        {
            // The selection is changed before the Bluetooth check, so a denied prompt leaves the
            // tapped printer selected but does not navigate.
            AppSettings.SelectedPrinterInformation = preview.Printer;
            if (BleGenericPrinterInformationHelper.IsBlePrinter(preview.Printer))
            {
                if (!await Common.VerifyAndPromptForBluetoothAccess(true, true))
                {
                    return;
                }

                await PrinterConnectionHelper.StartMonitoringBlePrinter(preview.Printer);
            }
            else
            {
                // Non-BLE printers connect in the background, and the method continues without
                // waiting for the connection.
                PrinterConnectionHelper.ConnectToPrinterBackground(preview.Printer);
            }
        }

        _isNavigationTriggered = true;
        var viewModel = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
        // Snackbars are turned off, and status and details are loaded before the push, so the
        // status page opens already populated.
        viewModel.ShowSnackbarMessages = false;
        await viewModel.UpdatePrinterStatusDetails();
        await viewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation);
        var nextPage = new PrinterStatusPage(viewModel, preview.Printer);
        await Common.CustomNavigation.PushAsync(nextPage);
    }

    #endregion

    #region Overrides of VisualElement

    /// <summary>
    ///     Called when the allocated size changes to, or is initialized to, the specified width and height.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Hides the options panel when the aspect ratio crosses between portrait (ratio above 1)
        // and landscape (ratio below 1). Example: 400x800 then 800x400 gives 2 then 0.5, so the
        // panel is hidden. On the first allocation the stored size is 0, so 0/0 is NaN, every
        // comparison is false and nothing is hidden.
        if (_width != width || _height != height)
        {
            if (height > 0 && width > 0)
            {
                if ((height / width > 1 && _height / _width < 1) || (height / width < 1 && _height / _width > 1))
                {
                    _ = HideAllSlideViews();
                }
            }
        }

        _width = width;
        _height = height;
    }

    #endregion

    #region Overrides of BaseContentPage

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Stop subscribing to events (like when adding/removing printers)
        PrinterConnectionHelper.PrinterForgottenEvent -= OnPrintersChanged;
        // Unsubscribing here pairs with subscribing in OnAppearing, so handlers are not attached
        // twice across repeated appearances.
        BlePrinterDiscoveryHelper.PrintersListChangedEvent -= OnBlePrintersListChanged;

        // Last() is the top of the navigation stack. No reload is sent when this page started the
        // navigation or when the BLE discovery page is on top.
        if (_isNavigationTriggered || Common.CustomNavigation.NavigationStack.Last() is PrinterSetupBlePrinterDiscoveryPage)
        {
            return;
        }

        // Reload everything in case the user added or removed a printer.
        // This ensures things like the debug screen -> show BLE printers will be correct.
        WeakReferenceMessenger.Default.Send(new ReloadPrinterInformationMessage());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Start subscribing to events like when adding/removing printers
        PrinterConnectionHelper.PrinterForgottenEvent += OnPrintersChanged;
        BlePrinterDiscoveryHelper.PrintersListChangedEvent += OnBlePrintersListChanged;
        // The handlers are attached before the scanner restarts, so list changes from the new scan
        // reach OnBlePrintersListChanged.
        BlePrinterDiscoveryHelper.RestartBleScanner();

        LoadPrinters();

        // Cleared after loading so that the next time the page disappears it broadcasts a reload,
        // unless it navigates itself again.
        _isNavigationTriggered = false;
    }

    private async void OnPrintersChanged(object sender, PrinterInformation e)
    {
        // Any open options panel is closed before the lists are rebuilt.
        await HideAllSlideViews();
        LoadPrinters();
    }

    private void OnBlePrintersListChanged(object sender, IEnumerable<BleGenericPrinterInformation> printers)
    {
        // Refresh the BLE printers when bluetooth printers are discovered/lost.
        if (BottomSlideView is null)
        {
            LoadBLEPrinters();
        }
    }

    #endregion
}

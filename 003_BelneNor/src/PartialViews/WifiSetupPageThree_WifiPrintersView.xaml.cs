/*
 * Lists the printers that Wi-Fi discovery reports for one driver name, and lets the user pick one
 * or enter an IP address by hand. The constructor subscribes to the shared Wi-Fi service's
 * PrinterDiscovered event and starts discovery. Each report is moved to the main thread, filtered
 * under a lock and added to PrinterItems, and every change to that list refreshes SubTitleText. A
 * tap on a listed printer, or a manual IP printer that connects, unsubscribes the view and raises
 * PrinterSelectedEvent. Refresh empties the list and restarts discovery.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.ViewModels;
using CymeNia.Common;
using CymeNia.Logging;
using PE.MonitoringEngine;
using PE.PrinterServices;

namespace BelneNor.PartialViews;

/// <summary>
/// The Wi-Fi setup's printers page: lists the printers of the chosen model that Wi-Fi discovery
/// finds (a tap reports the printer through PrinterSelectedEvent with SelectedItemChangedEventArgs),
/// or takes a printer by its IP address (reported with empty event args, the printer in
/// AddedPrinterByIP). On Wi-Fi Direct the phone is on the printer's own network, and the printers
/// are looked for the same way.
/// </summary>
public partial class WifiSetupPageThree_WifiPrintersView : BaseSVGDrawableView
{
    private readonly string _printerDriverName;
    private readonly IWifiPrinterServices _wifiPrinterServices;
    /// <summary>
    /// Guards PrinterItems between the discovery callback and RefreshDiscoveredPrinters, so a clear
    /// cannot fall between the duplicate check and the add.
    /// </summary>
    private readonly object _printerDiscoveredLock = new();
    /// <summary>
    /// Each command is created on first read and then reused, so every binding sees the same
    /// instance.
    /// </summary>
    private ICommand _printerSelectedCommand;
    private ICommand _manualIpTappedCommand;
    private ICommand _refreshCommand;

    /// <summary>
    /// Listeners tell the two paths apart by the argument type: SelectedItemChangedEventArgs for a
    /// tapped printer, EventArgs.Empty for a manual IP printer, which is then in AddedPrinterByIP.
    /// </summary>
    public event EventHandler PrinterSelectedEvent;

    public ObservableCollection<PrinterInformation> PrinterItems { get; } = [];

    /// <summary>
    /// Set only after a printer entered by IP address has been created and has connected; otherwise
    /// it stays null.
    /// </summary>
    public WifiPrinterInformation AddedPrinterByIP { get; private set; }

    /// <summary>
    /// With zero items the subtitle says no printers were found, and from the first item on it asks
    /// the user to select one.
    /// </summary>
    public string SubTitleText => PrinterItems.Count == 0 ? "WifiSetup_NoPrinters".Localize() : "PrinterSetup_SelectPrinter".Localize();

    public ICommand PrinterSelectedCommand => _printerSelectedCommand ??= new Command<PrinterInformation>(OnPrinterSelected);

    public ICommand RefreshCommand => _refreshCommand ??= new AsyncCommand(RefreshDiscoveredPrinters,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error refreshing the Wi-Fi printers."));

    public ICommand ManualIpTappedCommand => _manualIpTappedCommand ??= new AsyncCommand(OnManualIpTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to manually enter IP address."));

    public WifiSetupPageThree_WifiPrintersView(string printerDriverName, bool isWifiDirect = false)
    {
        _printerDriverName = printerDriverName;
        // This is a shared service, so the view must remove its handler, which it does on either
        // kind of selection, or it keeps receiving reports.
        _wifiPrinterServices = Common.WifiPrinterServices;

        InitializeComponent();
        // SubTitleText is computed, so its change is raised by hand on every list change; for
        // example, going from 0 to 1 item switches the text.
        PrinterItems.CollectionChanged += (s, e) => OnPropertyChanged(nameof(SubTitleText));
        BindingContext = this;

        // The handler is attached before discovery starts, so no early report is missed.
        _wifiPrinterServices.PrinterDiscovered += OnPrinterDiscovered;
        _wifiPrinterServices.StartPrinterDiscovery();
    }

    /// <summary>
    /// Forgets the printers found so far and looks again.
    /// </summary>
    public Task RefreshDiscoveredPrinters()
    {
        lock (_printerDiscoveredLock)
        {
            PrinterItems.Clear();
        }

        // Stopping and then starting discovery lets printers be found again into the list that was
        // just emptied.
        _wifiPrinterServices.StopPrinterDiscovery();
        _wifiPrinterServices.StartPrinterDiscovery();
        // The work is synchronous; the Task only lets the method serve as an AsyncCommand.
        return Task.CompletedTask;
    }

    private void OnPrinterDiscovered(object sender, PrinterInformation printerInformation)
    {
        // PrinterItems is bound to the view, so it is changed on the main thread.
        DeviceHelper.RunOnMainThreadAsync(() =>
        {
            // Driver names match without regard to case, so "mm100bt" matches "MM100BT". Entries
            // whose own PiclConnectionContext is null never count as duplicates.
            lock (_printerDiscoveredLock)
            {
                // Only the chosen model is listed, each printer once, and none already added.
                if (!printerInformation.DriverName.Equals(_printerDriverName, StringComparison.OrdinalIgnoreCase)
                    || PrinterItems.Any(p => p.PiclConnectionContext != null && p.PiclConnectionContext.Equals(printerInformation.PiclConnectionContext))
                    || AppSettings.PrinterInformationList.Any(p => p.PiclConnectionContext != null && p.PiclConnectionContext.Equals(printerInformation.PiclConnectionContext)))
                {
                    return;
                }

                PrinterItems.Add(printerInformation);
            }
        });
    }

    private void OnPrinterSelected(PrinterInformation printer)
    {
        // A null printer, such as a cleared selection, is ignored, and discovery keeps running.
        if (printer is null)
        {
            return;
        }

        // Discovery stops and the handler is removed before the event, so no more printers reach
        // the list while the next page takes over.
        _wifiPrinterServices.StopPrinterDiscovery();
        _wifiPrinterServices.PrinterDiscovered -= OnPrinterDiscovered;
        // The index is the printer's position in PrinterItems, or -1 if it is no longer there, for
        // example after a refresh.
        PrinterSelectedEvent?.Invoke(this, new SelectedItemChangedEventArgs(printer, PrinterItems.IndexOf(printer)));
    }

    private async Task OnManualIpTapped()
    {
        // Discovery stops before the popup opens, and the popup hands the typed text to
        // AddIpAddress.
        _wifiPrinterServices.StopPrinterDiscovery();
        var popupPage = new EntryInputPopup(
            new EntryInputViewModel("WifiSetup_PrinterIPAddress".Localize(), string.Empty, AddIpAddress)
            {
                DoApplyIpAddressValidationBehavior = true
            });

        await Common.CustomNavigation.OpenPopup(popupPage);
    }

    /// <summary>
    /// Called back by the entry popup with the raw text. An invalid address returns without any
    /// message from this method.
    /// </summary>
    private async void AddIpAddress(string ipAddressInput)
    {
        if (!ipAddressInput.IsValidIpAddress())
        {
            return;
        }

        // The model is found by an exact, case-sensitive match of the driver name. If no model
        // matches, the same failure popup is shown as for a failed creation or connection.
        var printer = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(_printerDriverName));
        if (printer is null)
        {
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "WifiSetup_ManualIPFailed".Localize());
            return;
        }

        // AEPP models are reached on port 9102 and all others (BMP protocol) on 9101, as discovery reaches them.
        var printerInfo = new WifiPrinterInformation
        {
            Id = Guid.NewGuid(),
            Name = ipAddressInput,
            InitialPrinterName = ipAddressInput,
            DriverName = printer.PrinterData.DriverName,
            IpAddress = ipAddressInput.Trim(),
            Ssid = null,
            Port = 9100,
            IsPiclEnabled = printer.PrinterData.IsAepp,
            IsBmpProtocol = !printer.PrinterData.IsAepp,
            PiclConnectionContext = new TcpConnectionContext(ipAddressInput.Trim(), printer.PrinterData.IsAepp ? 9102 : 9101)
        };

        // A creation error is logged with the trimmed address and then reported to the user as a
        // manual IP failure.
        try
        {
            DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(printerInfo);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, $"Failed to create the printer for manual IP {ipAddressInput.Trim()}.");
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "WifiSetup_ManualIPFailed".Localize());
            return;
        }

        // As a printer tapped in the list, it is taken only once it connects.
        if (!await PrinterConnectionHelper.ConnectToPrinter(printerInfo, showPopupOnFailure: false, showAccessoryPicker: false))
        {
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "WifiSetup_ManualIPFailed".Localize());
            return;
        }

        // Stored before the event, so listeners can read it while handling EventArgs.Empty.
        AddedPrinterByIP = printerInfo;
        // Discovery was already stopped in OnManualIpTapped, so only the handler is removed here.
        _wifiPrinterServices.PrinterDiscovered -= OnPrinterDiscovered;
        PrinterSelectedEvent?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Backs a printer status screen. It tracks one selected printer's connection state, loaded supply
 * and ribbon, power, firmware and file versions and print queue, and turns them into one
 * PrinterStatusDetailsModel plus many bindable flags. LoadPrinterInformation picks a data path:
 * BLE monitoring-engine events for BLE printers that use neither PICL nor BMP, PiclBmpService
 * events for PICL and BMP printers, or a one-shot background query for other non-AEPP printers.
 * Each path fills the shared supply, ribbon and user-error fields and builds or recomputes a
 * status. Every status goes through UpdatePrinterStatusDetailsOnUiThread, which stores it, raises
 * notifications and may show a snackbar or popup. Cut, feed and auto-shutoff commands share one
 * busy flag.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using AppDefaults = BelneNor.Models.AppDefaults;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using PE.Ble;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol.BMP;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using PE.PrinterServices;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Color = Microsoft.Maui.Graphics.Color;
using ExpressLabelsPrinterData = BelneNor.Data.ExpressLabelsPrinterData;
using IApolloPrinterToolkit = PE.Ble.IApolloPrinterToolkit;
using LabelPartInfo = CymeNia.LabelPartsDB.LabelPartInfo;
using PartsDatabase = CymeNia.LabelPartsDB.PartsDatabase;
using PrinterConnectionHelper = BelneNor.Helpers.PrinterConnectionHelper;
using ProxyLogger = CymeNia.Logging.ProxyLogger;
using BmpM710M610Data = PE.MonitoringEngine.Protocol.BMP.BmpM710M610Data;

namespace BelneNor.ViewModels;

/// <summary>
/// One instance follows one selected printer at a time. LoadPrinterInformation can swap
/// _printerInformation later, so the derived properties read it each time instead of caching
/// results from it.
/// </summary>
public class PrinterStatusViewModel : ViewModel
{
    /// <summary>
    /// Taken from the shared PrinterConnectionHelper instance in the constructor. Its events drive
    /// the PICL and BMP path, and LoadPrinterInformation stops it when a printer is neither AEPP
    /// nor BMP.
    /// </summary>
    private readonly PiclBmpService _piclBmpService;
    private PrinterInformation _printerInformation;
    private string _printerModel;
    private string _printerName;
    private string _printerImage;
    private string _supplyName;
    private string _supplyDimensions;
    /// <summary>
    /// The four user-error fields hold error text that the printer sends as PICL displayed-error
    /// properties, or that the BMP branch builds from error bits. When any of them is non-empty,
    /// UpdateConnectedPrinterStatus lets them override whatever status it chose before. The BLE
    /// path clears them on every update.
    /// </summary>
    private string _userErrorBody;
    private string _userErrorRemedy;
    private string _userErrorSeverity;
    private string _userErrorTitle;
    private Color _supplyColorTop;
    private Color _supplyColorBottom;
    /// <summary>
    /// Nullable so the view can tell "not reported" apart from a reported zero. The percentage
    /// setters clamp to a floor of 2, but null passes through unchanged.
    /// </summary>
    private int? _supplyRemaining;
    private int? _supplyRemainingPercentage;
    private string _ribbonName;
    /// <summary>
    /// Last Y number the printer reported, where 0 means none is known.
    /// UpdateConnectedPrinterStatus skips the part lookup and mismatch test while it is 0.
    /// LoadPrinterInformation resets it to 0 when the printer name changes, so the previous
    /// printer's supply does not carry over.
    /// </summary>
    private int _substrateYNumber;
    private string _substrateRomId;
    /// <summary>
    /// Raw width and height as last reported by PICL or BMP. They are kept so that supply
    /// dimensions are rebuilt only when one of them changes. Before formatting they are divided by
    /// 1000.0.
    /// </summary>
    private int _substrateWidth;
    private int _substrateHeight;
    private int? _ribbonRemaining;
    private int? _ribbonRemainingPercentage;
    private string _ribbonRomId;
    private PrinterStatusDetailsModel _printerStatusDetailsModel;
    private int? _batteryLevelPercentage;
    private Color _ribbonColor = Colors.Black;
    /// <summary>
    /// Starts true, so UpdateConnectedPrinterStatus raises no low-battery warning until a report
    /// says the printer runs on battery.
    /// </summary>
    private bool _isAcConnected = true;
    private bool _showPower;
    /// <summary>
    /// Defaults to true. LoadPrinterInformation resets it to true for every printer, and the plain
    /// BLE path sets it to false.
    /// </summary>
    private bool _showBatteryLevelAsPercentage = true;
    private DeviceConnectionType _connectionType;
    private int _jobsInQueue;
    private List<PrintQueueEntry> _printQueueEntries;
    /// <summary>
    /// Raw validity flags. The public ValidSupply and ValidRibbon also require a status model and
    /// an active connection. No setter exists, so every writer raises the change notification by
    /// hand, and ApolloPartIdentifier writes them through out parameters.
    /// </summary>
    private bool _validSupply;
    private bool _validRibbon;
    private bool _supplyIsTearoff;
    private bool _printerSupportsCuttingTearOffSupplies;
    private bool _showLastCheckedStatusText;
    private string _lastCheckedStatusText;
    private string _firmwareVersion;
    private string _wifiVersion;
    private string _bluetoothVersion;
    private string _yBFileVersion;
    private bool _isCartridgeBasedPrinter;
    private int _autoShutoffTimeInMinutes;
    /// <summary>
    /// Guards _isBusySendingBleCommand. Cut, feed and SetAutoShutoffInterval share this one flag,
    /// so only one printer command runs at a time. A request made while another is running returns
    /// at once and is not queued.
    /// </summary>
    private readonly object _busySendingBleCommandStatusLock = new object();
    private bool _isBusySendingBleCommand;
    private bool _isSubscribedToEvents;
    private bool _showSupplyColorUi = true;
    private bool _showRibbonColorUi = true;
    private ApolloPartIdentifier _apolloPartIdentifier;
    /// <summary>
    /// Set while a popup opened from this class is on screen. It stops the BLE substrate-out
    /// handler, the ELM Lite error popup and HandlePrintFailureAsync from stacking a second popup
    /// on top of the first.
    /// </summary>
    private bool _isShowingPopupMessage;
    /// <summary>
    /// Static, so it is shared by every instance. It holds the printer name and whether that
    /// printer's low-battery state has already been flagged once. It is reset when a different
    /// printer is loaded, when no printer is selected, or when the battery level returns to 10 or
    /// more.
    /// </summary>
    private static Tuple<string, bool> _lastPrinterWarnedThatBatteryIsLow = new(String.Empty, false);
    /// <summary>
    /// Ticks every 15 seconds and refreshes LastCheckedStatusText. It runs only for printers whose
    /// status is checked by polling: BMP61 on the PICL/BMP path, and the non-AEPP path after a
    /// successful check.
    /// </summary>
    private readonly Controls.StoppableTimer _statusTimer;
    /// <summary>
    /// Supply or ribbon name that marks a manual supply. Matching it hides the colour UI and
    /// percentages, and in UpdateConnectedPrinterStatus it raises the manual-supply error or the
    /// manual-ribbon warning.
    /// </summary>
    private const string ManualSupplyName = "MANUAL";

    private ICommand _cutTappedCommand;
    /// <summary>
    /// Created once on first access. The lambda claims the shared busy flag under the lock, sends
    /// the cut command, and releases the flag in finally. The flag is released even on the early
    /// return and on an exception.
    /// </summary>
    public ICommand CutTappedCommand =>
        _cutTappedCommand ??= new AsyncCommand(async () =>
        {
            // Testing and setting the flag inside one lock makes two quick taps impossible to both
            // pass. The second tap ends here without sending anything.
            lock (_busySendingBleCommandStatusLock)
            {
                if (_isBusySendingBleCommand)
                {
                    return;
                }

                _isBusySendingBleCommand = true;
            }

            try
            {
                if (_printerInformation is null)
                {
                    return;
                }

                // Only IApolloPrinterToolkit printers accept a cut command. For any other printer
                // type the tap does nothing.
                if (Helpers.PrinterConnectionHelper.CreatePrinter(_printerInformation) is IApolloPrinterToolkit printer)
                {
                    await printer.CutLabel();
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed, so the command never faults and the
                // finally block still frees the busy flag.
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to send a cut command to the printer.");
            }
            finally
            {
                lock (_busySendingBleCommandStatusLock)
                {
                    _isBusySendingBleCommand = false;
                }
            }
        });

    private ICommand _feedTappedCommand;
    /// <summary>
    /// Same claim, send and release pattern as CutTappedCommand, but it sends FeedLabel. Because
    /// the busy flag is shared, a feed tapped during a running cut is dropped.
    /// </summary>
    public ICommand FeedTappedCommand =>
        _feedTappedCommand ??= new AsyncCommand(async () =>
        {
            lock (_busySendingBleCommandStatusLock)
            {
                if (_isBusySendingBleCommand)
                {
                    return;
                }

                _isBusySendingBleCommand = true;
            }

            try
            {
                if (_printerInformation is null)
                {
                    return;
                }

                if (Helpers.PrinterConnectionHelper.CreatePrinter(_printerInformation) is IApolloPrinterToolkit printer)
                {
                    await printer.FeedLabel();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to send a feed label command to the printer.");
            }
            finally
            {
                lock (_busySendingBleCommandStatusLock)
                {
                    _isBusySendingBleCommand = false;
                }
            }
        });

    /// <summary>
    /// True only when Connectivity reports internet access. A device joined to a printer network
    /// without internet reads as false here.
    /// </summary>
    public bool IsWifiEnabled => Connectivity.NetworkAccess == NetworkAccess.Internet;

    /// <summary>
    /// Used only in UpdatePrinterStatusDetailsOnUiThread. Warning and Error statuses show a
    /// snackbar whatever this value is. It matters only for calls that pass false for
    /// onlyShowSnackbarOnWarningOrError.
    /// </summary>
    public bool ShowSnackbarMessages { get; set; } = true;

    private IWifiPrinterServices _wifiPrinterServices;
    /// <summary>
    /// Resolved lazily from Common on first use. Subscribe and unsubscribe both check it for null,
    /// so a missing service only skips the Wi-Fi state handler.
    /// </summary>
    public IWifiPrinterServices WifiPrinterServices => _wifiPrinterServices ??= Common.WifiPrinterServices;

    private bool _isWifiDirect;
    private bool _printerSupportsSendingCutCommands;
    private bool _printerSupportsSendingFeedCommands;
    private bool _printerSupportsSettingAutoShutoff;
    private bool clearAfterPrint;

    /// <summary>
    /// Setting this property is the single point where a new status becomes visible. It stores the
    /// model, re-raises every property that reads the status, and fires
    /// PrinterConnectionStatusChangedEvent only when CurrentStatus actually differs from before.
    /// </summary>
    public PrinterStatusDetailsModel PrinterStatusDetails
    {
        get => _printerStatusDetailsModel;
        set
        {
            // Captured before the field is overwritten, so the change test at the end compares the
            // old and new values. A null model counts as NoPrinter on both sides.
            var previousStatus = _printerStatusDetailsModel?.CurrentStatus ?? PrinterStatusDetailsModel.PrinterStatus.NoPrinter;
            SetProperty(ref _printerStatusDetailsModel, value);
            // These computed properties have no setters of their own. Without these notifications,
            // bindings would keep values derived from the old status.
            OnPropertyChanged(nameof(ValidRibbon));
            OnPropertyChanged(nameof(ValidSupply));
            OnPropertyChanged(nameof(ShowFirmware));
            OnPropertyChanged(nameof(ShowWiFi));
            OnPropertyChanged(nameof(ShowBluetooth));
            OnPropertyChanged(nameof(ShowYBFile));
            OnPropertyChanged(nameof(IsActivePrinterConnectionPicl));
            OnPropertyChanged(nameof(IsActiveLegacyPrinterConnection));
            OnPropertyChanged(nameof(IsActivePrinterConnection));
            OnPropertyChanged(nameof(IsActivePrinterPrinterConnectionBle));
            OnPropertyChanged(nameof(IsActiveNonLegacyPrinterConnection));
            OnPropertyChanged(nameof(ShowAbout));
            OnPropertyChanged(nameof(ShowPrinterSettings));
            OnPropertyChanged(nameof(ShowConnection));
            OnPropertyChanged(nameof(ShowPower));
            OnPropertyChanged(nameof(ShowPowerIcon));
            OnPropertyChanged(nameof(ShowCutFeedUiArea));
            OnPropertyChanged(nameof(ShowAutoShutoffUiArea));
            OnPropertyChanged(nameof(CanPrint));
            OnPropertyChanged(nameof(ShowStoreOnPrinterUiArea));
            OnPropertyChanged(nameof(ShowRibbonPercent));
            OnPropertyChanged(nameof(ShowSupplyPercent));
            OnPropertyChanged(nameof(ShowRibbonColorUi));
            OnPropertyChanged(nameof(ShowSupplyColorUi));
            OnPropertyChanged(nameof(ShowSupplyDimensions));
            
            var currentStatus = _printerStatusDetailsModel?.CurrentStatus ?? PrinterStatusDetailsModel.PrinterStatus.NoPrinter;
            // Example: going from Connected to Warning fires the event; replacing a Warning model
            // with another Warning model that has a new message does not.
            if (currentStatus != previousStatus)
            {
                PrinterConnectionStatusChangedEvent?.Invoke(this, currentStatus);
            }
        }
    }

    /// <summary>
    /// True whenever a label design is loaded. The supply-mismatch checks use it as their first
    /// condition, and HasEntitiesWithCanCut requires the design to be present.
    /// </summary>
    public bool ShowDifferentSupplyError => LabelDesignFile.Instance.UdfDesign != null;

    public string PrinterName
    {
        get => _printerName;
        set => SetProperty(ref _printerName, value);
    }

    public string FirmwareVersion
    {
        get => _firmwareVersion;
        set
        {
            // Notifies only when SetProperty reports a real change. The store-on-printer flag is
            // recomputed because CanStoreAndPrintJob takes FirmwareVersion. The WiFi, Bluetooth
            // and YB version setters below follow the same pattern.
            if (SetProperty(ref _firmwareVersion, value))
            {
                OnPropertyChanged(nameof(ShowFirmware));
                OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));
            }
        }
    }

    /// <summary>
    /// Each Show*Version flag needs both a non-empty version and an active connection, so the
    /// versions stay hidden after a disconnect even though the strings are kept.
    /// </summary>
    public bool ShowFirmware => !string.IsNullOrEmpty(FirmwareVersion) && IsActivePrinterConnection;

    public string WiFiVersion
    {
        get => _wifiVersion;
        set
        {
            if (SetProperty(ref _wifiVersion, value))
            {
                OnPropertyChanged(nameof(ShowWiFi));
                OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));
            }
        }
    }

    public bool ShowWiFi => !string.IsNullOrEmpty(WiFiVersion) && IsActivePrinterConnection;

    public string BluetoothVersion
    {
        get => _bluetoothVersion;
        set
        {
            if (SetProperty(ref _bluetoothVersion, value))
            {
                OnPropertyChanged(nameof(ShowBluetooth));
                OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));
            }
        }
    }

    public bool ShowBluetooth => !string.IsNullOrEmpty(BluetoothVersion) && IsActivePrinterConnection;

    public string YBFileVersion
    {
        get => _yBFileVersion;
        set
        {
            if (SetProperty(ref _yBFileVersion, value))
            {
                OnPropertyChanged(nameof(ShowYBFile));
                OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));
            }
        }
    }

    public bool ShowYBFile => !string.IsNullOrEmpty(YBFileVersion) && IsActivePrinterConnection;

    public string PrinterImage
    {
        get => _printerImage;
        set => SetProperty(ref _printerImage, value);
    }

    public string PrinterModel
    {
        get => _printerModel;
        set => SetProperty(ref _printerModel, value);
    }

    public string SupplyName
    {
        get => _supplyName;
        set
        {
            if (SetProperty(ref _supplyName, value))
            {
                OnPropertyChanged(nameof(LabelPartInfo));
                OnPropertyChanged(nameof(ShowSupplyDimensions));
                // Hides the supply colour swatch for a manual supply. LabelPartInfo and
                // ShowSupplyDimensions also depend on the name, so they are re-raised here.
                ShowSupplyColorUi = value != ManualSupplyName;
            }
        }
    }

    /// <summary>
    /// Gives "0" when no Y number is known.
    /// </summary>
    public string SupplyYNumber => _substrateYNumber.ToString();

    public string SupplyRomId
    {
        get => _substrateRomId;
        set => SetProperty(ref _substrateRomId, value);
    }

    /// <summary>
    /// Returns false without a status model. Otherwise it needs an active connection and a supply
    /// that the last update marked valid.
    /// </summary>
    public bool ValidSupply
    {
        get
        {
            if (PrinterStatusDetails == null)
            {
                return false;
            }

            OnPropertyChanged(nameof(ShowSupplyDimensions));
            return IsActivePrinterConnection && _validSupply;
        }
    }

    public bool ValidRibbon
    {
        get
        {
            if (PrinterStatusDetails == null)
            {
                return false;
            }

            return IsActivePrinterConnection && _validRibbon;
        }
    }

    /// <summary>
    /// Needs the printer's PrinterData to allow ribbon percentages and the ribbon not to be manual.
    /// A null printer gives false.
    /// </summary>
    public bool ShowRibbonPercent => _printerInformation?.PrinterData.ShowRibbonPercent == true && RibbonName != ManualSupplyName;

    /// <summary>
    /// Dimensions show only for a valid, non-manual supply on an active connection.
    /// </summary>
    public bool ShowSupplyDimensions => SupplyName != ManualSupplyName && _validSupply && IsActivePrinterConnection;

    public bool ShowSupplyPercent => SupplyName != ManualSupplyName;

    public bool IsCartridgeBasedPrinter
    {
        get => _isCartridgeBasedPrinter;
        private set
        {
            if (SetProperty(ref _isCartridgeBasedPrinter, value))
            {
                // Several update paths choose the ribbon label from this flag, so RibbonName is
                // re-raised when it changes.
                OnPropertyChanged(nameof(RibbonName));
            }
        }
    }

    public string SupplyDimensions
    {
        get => _supplyDimensions;
        set => SetProperty(ref _supplyDimensions, value);
    }

    public Color SupplyColorTop
    {
        get => _supplyColorTop;
        set => SetProperty(ref _supplyColorTop, value);
    }

    public Color SupplyColorBottom
    {
        get => _supplyColorBottom;
        set => SetProperty(ref _supplyColorBottom, value);
    }

    public bool ShowSupplyColorUi
    {
        get => _showSupplyColorUi;
        set => SetProperty(ref _showSupplyColorUi, value);
    }

    public bool ShowRibbonColorUi
    {
        get => _showRibbonColorUi;
        set => SetProperty(ref _showRibbonColorUi, value);
    }

    public int? SupplyRemaining
    {
        get => _supplyRemaining;
        set => SetProperty(ref _supplyRemaining, value);
    }

    public int? SupplyRemainingPercentage
    {
        get => _supplyRemainingPercentage;
        // Reported values are clamped to a floor of 2, so 0 or 1 are stored as 2 and 57 stays 57.
        // The low-supply check in UpdateConnectedPrinterStatus (below 15) still triggers for them.
        set => SetProperty(ref _supplyRemainingPercentage, value == null ? null : Math.Max(2, value.Value));
    }

    public bool SupplyIsTearoff
    {
        get => _supplyIsTearoff;
        set => SetProperty(ref _supplyIsTearoff, value);
    }

    public bool PrinterSupportsCuttingTearOffSupplies
    {
        get => _printerSupportsCuttingTearOffSupplies;
        set => SetProperty(ref _printerSupportsCuttingTearOffSupplies, value);
    }

    /// <summary>
    /// Reports whether the open design's first region has any entity marked CanCut. It only does so
    /// when the selected printer has an XY cutter and the design's part is XY-cuttable. UdfDesign
    /// must be non-null, because it is dereferenced before any check.
    /// </summary>
    public bool HasEntitiesWithCanCut()
    {
        // Only the first region is examined. A design with no regions returns false.
        var region = LabelDesignFile.Instance.UdfDesign.Regions.FirstOrDefault();
        if (region is null)
        {
            return false;
        }
        
        var printerSpecificDB = Common.GetPrinterSpecificDb();
        if (AppSettings.SelectedPrinterInformation != null && printerSpecificDB.HasXYCutter(AppSettings.SelectedPrinterInformation.DriverName) && LabelDesignFile.Instance.PartInfo.IsXYCuttable)
        {
            return region.LabelEntities.Any(entity => entity.CanCut);
        }
        
        return false;
    }

    /// <summary>
    /// Looked up again from the parts database on every read, by SupplyName. It is re-raised
    /// whenever SupplyName changes.
    /// </summary>
    public LabelPartInfo LabelPartInfo => Common.GetPartsDb().GetLabelPartByName(SupplyName, true);

    public string RibbonName
    {
        get => _ribbonName;
        set
        {
            if (SetProperty(ref _ribbonName, value))
            {
                OnPropertyChanged(nameof(ShowRibbonPercent));
                // Mirrors SupplyName: a manual ribbon hides the ribbon colour UI, and the ribbon
                // percentage depends on the name.
                ShowRibbonColorUi = value != ManualSupplyName;
            }
        }
    }

    public Color RibbonColor
    {
        get => _ribbonColor;
        set => SetProperty(ref _ribbonColor, value);
    }

    public int? RibbonRemaining
    {
        get => _ribbonRemaining;
        set => SetProperty(ref _ribbonRemaining, value);
    }

    public int? RibbonRemainingPercentage
    {
        get => _ribbonRemainingPercentage;
        // Same floor of 2 as the supply percentage, so a report of 0 is stored as 2.
        set => SetProperty(ref _ribbonRemainingPercentage, value == null ? null : Math.Max(value.Value, 2));
    }

    public string RibbonRomId
    {
        get => _ribbonRomId;
        set => SetProperty(ref _ribbonRomId, value);
    }

    public int? BatteryLevelPercentage
    {
        get => _batteryLevelPercentage;
        // Floor of 2. The PICL and BMP paths also cap the value at 100 first, so a report of 150
        // becomes 100 and -5 becomes 2.
        set => SetProperty(ref _batteryLevelPercentage, value == null ? null : Math.Max(value.Value, 2));
    }

    public bool IsAcConnected
    {
        get => _isAcConnected;
        set => SetProperty(ref _isAcConnected, value);
    }

    public bool ShowPower
    {
        get => _showPower;
        set => SetProperty(ref _showPower, value);
    }

    public bool ShowBatteryStatusAsPercentage
    {
        get => _showBatteryLevelAsPercentage;
        set => SetProperty(ref _showBatteryLevelAsPercentage, value);
    }

    public DeviceConnectionType ConnectionType
    {
        get => _connectionType;
        set => SetProperty(ref _connectionType, value);
    }

    public int JobsInQueue
    {
        get => _jobsInQueue;
        set => SetProperty(ref _jobsInQueue, value);
    }

    public List<PrintQueueEntry> PrintQueueEntries
    {
        get => _printQueueEntries;
        set => SetProperty(ref _printQueueEntries, value);
    }

    public bool ShowLastCheckedStatusText
    {
        get => _showLastCheckedStatusText;
        set => SetProperty(ref _showLastCheckedStatusText, value);
    }

    public string LastCheckedStatusText
    {
        get => _lastCheckedStatusText;
        set => SetProperty(ref _lastCheckedStatusText, value);
    }

    /// <summary>
    /// PrinterConnectionStatusChangedEvent carries the new status and comes from the
    /// PrinterStatusDetails setter or from a null-printer load. LoadedSupplyChanged carries the Y
    /// number as a string each time an update path sees a different supply.
    /// </summary>
    public event EventHandler<PrinterStatusDetailsModel.PrinterStatus> PrinterConnectionStatusChangedEvent;
    public event EventHandler<string> LoadedSupplyChanged;

    public bool IsWifiDirect
    {
        get => _isWifiDirect;
        set => SetProperty(ref _isWifiDirect, value);
    }

    /// <summary>
    /// True only for a Wi-Fi Direct printer that is Disconnected while the device has internet and
    /// is not on the same network as the printer. The view can then point to the network instead of
    /// the printer.
    /// </summary>
    public bool IsWifiDirectNetworkError
    {
        get
        {
            return
                _printerInformation is WifiPrinterInformation
                && PrinterStatusDetails != null
                && PrinterStatusDetails.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Disconnected
                && IsWifiEnabled
                && (_printerInformation as WifiPrinterInformation).IsWifiDirect && !PrinterConnectionHelper.IsDeviceConnectedToSameNetworkAsPrinter(_printerInformation as WifiPrinterInformation);
        }
    }

    public string WifiDirectNetworkName { get; set; }
    /// <summary>
    /// False both without a status model and when the status is NoPrinter.
    /// </summary>
    public bool HasPrinter => PrinterStatusDetails != null && PrinterStatusDetails.CurrentStatus != PrinterStatusDetailsModel.PrinterStatus.NoPrinter;

    /// <summary>
    /// A Wi-Fi Direct printer keeps the connection area visible while internet is available, even
    /// before any status arrives.
    /// </summary>
    public bool ShowConnection => (IsWifiDirect && IsWifiEnabled) || HasPrinter;

    public bool ShowAbout => !string.IsNullOrEmpty(FirmwareVersion) && HasPrinter;

    /// <summary>
    /// Matches "M211" anywhere in PrinterModel, which LoadPrinterInformation builds as a localized
    /// prefix plus the driver name. In the ELM Lite build it is always shown when a printer exists.
    /// </summary>
    public bool ShowPrinterSettings => ((PrinterModel != null && PrinterModel.Contains("M211")) || Common.IsELMLite) && HasPrinter;

    /// <summary>
    /// The non-legacy check is evaluated first and returns false for a null printer, so
    /// _printerInformation is only read when it is set.
    /// </summary>
    public bool IsActivePrinterConnectionPicl => IsActiveNonLegacyPrinterConnection && _printerInformation.IsPiclEnabled;

    public bool IsActivePrinterPrinterConnectionBle => IsActiveNonLegacyPrinterConnection && BleGenericPrinterInformationHelper.IsBlePrinter(_printerInformation);

    /// <summary>
    /// A printer without PICL counts as an active legacy connection in the Connected, Error or
    /// Warning states. Connecting, Disconnected and NoPrinter do not count.
    /// </summary>
    public bool IsActiveLegacyPrinterConnection
    {
        get
        {
            if (_printerInformation != null && !_printerInformation.IsPiclEnabled)
            {
                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected)
                {
                    return true;
                }

                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Error)
                {
                    return true;
                }

                return PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;
            }

            return false;
        }
    }

    /// <summary>
    /// Same three active states as the legacy check, but only for printers that use PICL or are BLE
    /// printers. A printer can match both this and the legacy check.
    /// </summary>
    public bool IsActiveNonLegacyPrinterConnection
    {
        get
        {
            if (_printerInformation != null && (_printerInformation.IsPiclEnabled || BleGenericPrinterInformationHelper.IsBlePrinter(_printerInformation)))
            {
                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected)
                {
                    return true;
                }

                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Error)
                {
                    return true;
                }

                return PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;
            }

            return false;
        }
    }

    /// <summary>
    /// Ignores the protocol and requires only a printer in the Connected, Error or Warning state.
    /// An Error state still counts as active, so versions and supply details stay visible while the
    /// printer reports a fault.
    /// </summary>
    public bool IsActivePrinterConnection
    {
        get
        {
            if (_printerInformation != null)
            {
                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected)
                {
                    return true;
                }

                if (PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Error)
                {
                    return true;
                }

                return PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;
            }

            return false;
        }
    }

    /// <summary>
    /// Hidden for the two driver names listed. IsActivePrinterConnection is checked first, which
    /// keeps DriverName from being read on a null printer.
    /// </summary>
    public bool ShowPowerIcon => IsActivePrinterConnection && _printerInformation.DriverName != "BMP61" && _printerInformation.DriverName != "BMP51(53)";

    public bool PrinterSupportsSendingCutCommands
    {
        get => _printerSupportsSendingCutCommands;
        set => SetProperty(ref _printerSupportsSendingCutCommands, value);
    }

    public bool PrinterSupportsSendingFeedCommands
    {
        get => _printerSupportsSendingFeedCommands;
        set => SetProperty(ref _printerSupportsSendingFeedCommands, value);
    }

    /// <summary>
    /// Asks the printer-specific database whether this driver and firmware can store jobs. It is
    /// re-raised whenever one of the version strings changes.
    /// </summary>
    public bool PrinterSupportsSendingStoreOnPrinterCommands
    {
        get
        {
            if (_printerInformation == null)
            {
                return false;
            }

            return Common.GetPrinterSpecificDb().CanStoreAndPrintJob(_printerInformation.DriverName, FirmwareVersion);
        }
    }

    /// <summary>
    /// Cut and feed controls appear only when the driver supports at least one of them and the
    /// printer is an active BLE connection.
    /// </summary>
    public bool ShowCutFeedUiArea => (PrinterSupportsSendingCutCommands || PrinterSupportsSendingFeedCommands) && IsActivePrinterPrinterConnectionBle;

    public bool ShowStoreOnPrinterUiArea => PrinterSupportsSendingStoreOnPrinterCommands && IsActivePrinterConnection;

    public bool PrinterSupportsSettingAutoShutoff
    {
        get => _printerSupportsSettingAutoShutoff;
        set => SetProperty(ref _printerSupportsSettingAutoShutoff, value);
    }

    public bool ShowAutoShutoffUiArea => PrinterSupportsSettingAutoShutoff && IsActivePrinterPrinterConnectionBle;

    public int AutoShutoffTimeInMinutes
    {
        get => _autoShutoffTimeInMinutes;
        private set
        {
            if (SetProperty(ref _autoShutoffTimeInMinutes, value))
            {
                OnPropertyChanged(nameof(AutoShutoffTimeInMinutesString));
            }
        }
    }

    /// <summary>
    /// Formats the localized template with the minute count. The AutoShutoffTimeInMinutes setter
    /// re-raises it.
    /// </summary>
    public string AutoShutoffTimeInMinutesString => string.Format("PrinterStatus_AutoShutdown_InMinutes".Localize(), AutoShutoffTimeInMinutes);


    /// <summary>
    /// Unlike the IsActive* checks, Error blocks printing: only Connected and Warning allow it.
    /// </summary>
    public bool CanPrint
    {
        get
        {
            if (_printerInformation != null && PrinterStatusDetails?.CurrentStatus != null)
            {
                return PrinterStatusDetails.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected
                    || PrinterStatusDetails.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;
            }

            return false;
        }
    }

    /// <summary>
    /// Raises a change every time it is set, even when the value is the same.
    /// </summary>
    public bool ClearAfterPrint
    {
        get => clearAfterPrint;
        set
        {
            clearAfterPrint = value;
            OnPropertyChanged(nameof(ClearAfterPrint));
        }
    }

    /// <summary>
    /// Builds the view model for a given printer, or for no printer when the argument is null. The
    /// status timer is created before LoadPrinterInformation, which may start it.
    /// </summary>
    public PrinterStatusViewModel(PrinterInformation printerInformation)
    {
        _printerInformation = printerInformation;
        _piclBmpService = PrinterConnectionHelper.PiclBmpServiceInstance;

        _statusTimer = new Controls.StoppableTimer(TimeSpan.FromSeconds(15), UpdateNonAeppPrinterStatusText);
        if (_printerInformation is WifiPrinterInformation)
        {
            IsWifiDirect = (_printerInformation as WifiPrinterInformation).IsWifiDirect;
            if (IsWifiDirect && DeviceInfo.Platform == DevicePlatform.Android)
            {
                // Only on Android the SSID has its double quotes removed, so a quoted name like
                // "abc" becomes abc.
                WifiDirectNetworkName = (_printerInformation as WifiPrinterInformation)?.Ssid?.Replace("\"", string.Empty);
            }
        }

        if (_printerInformation != null)
        {
            // The returned task is not awaited, so the constructor returns while the asynchronous
            // part of the load may still be running.
            LoadPrinterInformation(_printerInformation);
        }
        else
        {
            // Without a printer the status starts as NoPrinter, so the IsActive* checks and
            // CanPrint all read false.
            PrinterStatusDetails = new PrinterStatusDetailsModel
            {
                CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.NoPrinter,
                IsAeppPrinter = false
            };
        }

        ExpressLabelsPrinterData supportedDriver = null;
        if (_printerInformation != null)
        {
            // FirstOrDefault means an unknown driver leaves the image and capability flags unset
            // and skips the event subscription.
            supportedDriver = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(_printerInformation.DriverName));
        }

        if (supportedDriver != null)
        {
            PrinterImage = supportedDriver.ImageFile;
            PrinterSupportsCuttingTearOffSupplies = supportedDriver.PrinterData.SupportsCuttingTearOffSupplies;
            // Subscribing is idempotent, so it does no harm that LoadPrinterInformation may
            // already have subscribed on the plain BLE path.
            SubscribeToEvents();
            IsCartridgeBasedPrinter = supportedDriver.IsCartridgeBased;
        }
    }

    /// <summary>
    /// Re-targets the view model at a printer, or at none. It resets the per-printer flags, fills
    /// in name, model, image and connection type, and picks one of three update paths from the
    /// driver data. showSupplyDifferentError is not used in the body.
    /// </summary>
    public async Task LoadPrinterInformation(PrinterInformation printerInformation, bool showSupplyDifferentError = true)
    {
        // Example: a switch from a printer named A to one named B clears the Y number. Loading A
        // again keeps it.
        if (_printerInformation?.Name != printerInformation?.Name)
        {
            _substrateYNumber = 0;
        }

        _printerInformation = printerInformation;
        ShowLastCheckedStatusText = false;

        // Needs PrinterStatusDetails to exist already, because CurrentStatus is set on it before
        // the full recompute. The constructor always creates a model first when given null.
        if (_printerInformation == null)
        {
            PrinterName = "PrinterStatus_NoSelectedPrinter".Localize();
            PrinterStatusDetails.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.NoPrinter;
            // Clearing the shared low-battery record lets the next printer be warned again.
            _lastPrinterWarnedThatBatteryIsLow = new Tuple<string, bool>(string.Empty, false);
            await UpdatePrinterStatusDetails();
            OnPropertyChanged(nameof(ShowConnection));
            OnPropertyChanged(nameof(ShowAbout));
            PrinterConnectionStatusChangedEvent?.Invoke(this, PrinterStatusDetails.CurrentStatus);
        }
        else
        {
            // The name is compared case-insensitively. The warned flag is reset only when the
            // printer differs, so reloading the same printer does not warn twice.
            if (!_lastPrinterWarnedThatBatteryIsLow.Item1.Equals(_printerInformation.Name, StringComparison.OrdinalIgnoreCase))
            {
                _lastPrinterWarnedThatBatteryIsLow = new Tuple<string, bool>(_printerInformation.Name, false);
            }

            // Capability flags are cleared first so that no value from the previous printer
            // survives. The driver data then sets the cut and feed support, and only the plain BLE
            // path turns auto-shutoff back on.
            PrinterSupportsSendingCutCommands = false;
            PrinterSupportsSendingFeedCommands = false;
            PrinterSupportsSettingAutoShutoff = false;
            ShowBatteryStatusAsPercentage = true;
            PrinterName = _printerInformation.Name;
            PrinterModel = "PrinterModel".Localize() + " " + _printerInformation.DriverName;
            // Printer types not listed here keep the previous ConnectionType and IsWifiDirect
            // values.
            switch (_printerInformation)
            {
                case WifiPrinterInformation:
                    ConnectionType = DeviceConnectionType.Wifi;
                    IsWifiDirect = (_printerInformation as WifiPrinterInformation).IsWifiDirect;
                    break;
                case BluetoothPrinterInformation:
                case BleGenericPrinterInformation:
                    ConnectionType = DeviceConnectionType.Bluetooth;
                    IsWifiDirect = false;
                    break;
            }

            // Unlike the constructor, First throws when no entry matches the driver name, so every
            // printer loaded here must have a driver entry in ExpressLabelsPrinterDataList.
            var supportedDriver = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.First(pd => pd.PrinterData.DriverName.Equals(_printerInformation.DriverName));
            PrinterImage = supportedDriver.ImageFile;
            IsCartridgeBasedPrinter = supportedDriver.IsCartridgeBased;
            PrinterSupportsCuttingTearOffSupplies = supportedDriver.PrinterData.SupportsCuttingTearOffSupplies;
            PrinterSupportsSendingFeedCommands = supportedDriver.PrinterData.SupportsSendingFeedCommands;
            PrinterSupportsSendingCutCommands = supportedDriver.PrinterData.SupportsSendingCutCommands;
            // AEPP drivers and BMP-protocol printers get live updates. Every other printer goes to
            // the one-shot query in the else branch.
            if (supportedDriver.PrinterData.IsAepp || printerInformation.IsBmpProtocol)
            {
                // A BLE printer that uses neither PICL nor BMP takes its state from the BLE
                // monitoring engine instead of PiclBmpService.
                if (BleGenericPrinterInformationHelper.IsBlePrinter(_printerInformation) && !_printerInformation.IsPiclEnabled && !_printerInformation.IsBmpProtocol)
                {
                    SubscribeToEvents();

                    // Default these to true even for first boot when we don't know the firmware version
                    PrinterSupportsSettingAutoShutoff = true;

                    // The BLE state reports battery charge as named levels rather than numbers, so
                    // the level is shown instead of a percentage.
                    ShowBatteryStatusAsPercentage = false;
                    
                    ShowPower = true;
                    
                    // Gives the ribbon a generic localized colour label.
                    RibbonName = "LabelSetupPage_RibbonColor".Localize();

                    // The connection status is shown first, and the latest BLE properties are
                    // applied afterwards. With no BLE state yet the method returns here, which
                    // also skips the property notifications below.
                    await UpdateBlePrinterConnectionStatus(BleMonitoringEngine.GetMonitoringEngineState());
                    var blePiclState = BleMonitoringEngine.GetBlePiclState();

                    if (blePiclState is null)
                    {
                        return;
                    }

                    UpdateWithLatestBleProperties(_printerInformation, blePiclState);
                }
                else
                {
                    // Reads the values the service already holds instead of waiting for its next
                    // events. The status recompute is started without being awaited.
                    UpdateWithLatestPiclBmpProperties(this, new EventArgs());
                    UpdatePrinterStatusDetails();
                    UpdatePrintJobQueue(this, new EventArgs());

                    // BMP61 is handled as non-AEPP here. It gets the same "last checked" text and
                    // timer as the non-AEPP path.
                    if (_printerInformation.DriverName == "BMP61")
                    {
                        if (PrinterStatusDetails != null)
                        {
                            PrinterStatusDetails.IsAeppPrinter = false;
                        }

                        UpdateNonAeppPrinterStatusText();
                        ShowLastCheckedStatusText = true;
                        _statusTimer.Start(true);
                    }
                }

                // These properties depend on the printer and the connection state together, so
                // they are raised once on the main thread after the branch finishes.
                await DeviceHelper.RunOnMainThreadAsync(() =>
                {
                    OnPropertyChanged(nameof(IsWifiDirectNetworkError));
                    OnPropertyChanged(nameof(IsWifiDirect));
                    OnPropertyChanged(nameof(ShowConnection));
                    OnPropertyChanged(nameof(IsActivePrinterConnectionPicl));
                    OnPropertyChanged(nameof(ShowPowerIcon));
                    OnPropertyChanged(nameof(ShowAbout));
                    OnPropertyChanged(nameof(ShowPrinterSettings));
                    OnPropertyChanged(nameof(ShowPower));
                });
            }
            else
            {
                // The service is stopped before the one-shot query, so it does not keep reporting
                // for a printer it no longer serves.
                await _piclBmpService.StopService();

                // The query runs on the thread pool without being awaited. The continuation raises
                // the dependent properties on the main thread after the query ends, whether it
                // succeeded or not.
                Task.Run(UpdateWithLatestPropertiesNonAEPPPrinter).ContinueWith(c =>
                {
                    return DeviceHelper.RunOnMainThreadAsync(() =>
                    {
                        OnPropertyChanged(nameof(IsWifiDirectNetworkError));
                        OnPropertyChanged(nameof(IsWifiDirect));
                        OnPropertyChanged(nameof(ShowConnection));
                        OnPropertyChanged(nameof(IsActivePrinterConnectionPicl));
                        OnPropertyChanged(nameof(ShowPowerIcon));
                        OnPropertyChanged(nameof(ShowAbout));
                        OnPropertyChanged(nameof(ShowPrinterSettings));
                        OnPropertyChanged(nameof(ShowPower));
                    });
                });
            }
        }
    }

    /// <summary>
    /// Detaches every handler that SubscribeToEvents attaches and clears the guard, so a later
    /// SubscribeToEvents works again. The PrinterConnectionHelper events are static, so they keep
    /// this instance reachable until this method runs.
    /// </summary>
    public void UnsubscribeFromEvents()
    {
        PrinterConnectionHelper.BlePrinterConnectionStatusChangedEvent -= OnBlePrinterConnectionStatusChanged;
        PrinterConnectionHelper.BlePrinterPiclStateChangedEvent -= OnBlePrinterPiclStateChanged;

        if (WifiPrinterServices != null)
        {
            WifiPrinterServices.WifiStateChanged -= WifiPrinterServicesOnWifiStateChanged;
        }

        _piclBmpService.BiDiPropertiesChanged -= UpdateWithLatestPiclBmpProperties;
        _piclBmpService.ServiceStatusChanged -= UpdatePrinterStatusDetails;
        _piclBmpService.PrintQueueChanged -= UpdatePrintJobQueue;

        _isSubscribedToEvents = false;
    } 
    
    /// <summary>
    /// The guard flag makes repeated calls harmless. Without it, each call would add the handlers
    /// again and every update would run several times.
    /// </summary>
    public void SubscribeToEvents()
    {
        if (_isSubscribedToEvents)
        {
            return;
        }

        PrinterConnectionHelper.BlePrinterConnectionStatusChangedEvent += OnBlePrinterConnectionStatusChanged;
        PrinterConnectionHelper.BlePrinterPiclStateChangedEvent += OnBlePrinterPiclStateChanged;

        if (WifiPrinterServices != null)
        {
            WifiPrinterServices.WifiStateChanged += WifiPrinterServicesOnWifiStateChanged;
        }

        _piclBmpService.BiDiPropertiesChanged += UpdateWithLatestPiclBmpProperties;
        _piclBmpService.ServiceStatusChanged += UpdatePrinterStatusDetails;
        _piclBmpService.PrintQueueChanged += UpdatePrintJobQueue;

        _isSubscribedToEvents = true;
    }

    /// <summary>
    /// A PICL-enabled printer re-reads the latest values from PiclBmpService. Any other printer
    /// takes the state carried by the event.
    /// </summary>
    private void OnBlePrinterPiclStateChanged(object sender, PrinterConnectionHelper.BlePrinterPiclStateChangedEventArgs e)
    {
        if (e.PrinterInformation.IsPiclEnabled)
        {
            UpdateWithLatestPiclBmpProperties(this, EventArgs.Empty);
        }
        else
        {
            UpdateWithLatestBleProperties(e.PrinterInformation, e.PiclState);
        }
    }

    private void OnBlePrinterConnectionStatusChanged(object sender, PE.Ble.MonitoringEngineState e)
    {
        // Runs without being awaited. SafeFireAndForget keeps an exception from escaping the event
        // callback.
        UpdateBlePrinterConnectionStatus(e).SafeFireAndForget();
    }

    /// <summary>
    /// Maps a monitoring-engine state to a fresh status model and publishes it. States not listed
    /// keep the model's default CurrentStatus.
    /// </summary>
    private async Task UpdateBlePrinterConnectionStatus(MonitoringEngineState e)
    {
        var printerStatus = new PrinterStatusDetailsModel();
        switch (e)
        {
            case MonitoringEngineState.Looking:
            case MonitoringEngineState.Connecting:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting;
                printerStatus.MessageTitle = "PrinterStatus_Connecting".Localize();
                break;
            case MonitoringEngineState.Connected:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connected;
                printerStatus.MessageTitle = "PrinterStatus_Initialized".Localize();
                printerStatus.Message = "PrinterStatus_Initialized_Description".Localize();
                break;
            case MonitoringEngineState.Disconnecting:
            case MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse:
            case MonitoringEngineState.MonitoringStoppedLostOwnership:
            case MonitoringEngineState.MonitoringStopped:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected;
                printerStatus.MessageTitle = "PrinterStatus_Disconnected".Localize();
                break;
        }

        await UpdatePrinterStatusDetailsOnUiThread(printerStatus);
    }

    /// <summary>
    /// Wi-Fi availability feeds the Wi-Fi Direct error and the connection area, so all three are
    /// re-raised.
    /// </summary>
    private void WifiPrinterServicesOnWifiStateChanged(object o, EventArgs e)
    {
        OnPropertyChanged(nameof(IsWifiEnabled));
        OnPropertyChanged(nameof(IsWifiDirectNetworkError));
        OnPropertyChanged(nameof(ShowConnection));
    }

    /// <summary>
    /// An async void adapter with the EventHandler signature, so it can be subscribed to
    /// ServiceStatusChanged.
    /// </summary>
    public async void UpdatePrinterStatusDetails(object sender, EventArgs e)
    {
        await UpdatePrinterStatusDetails();
    }

    /// <summary>
    /// Rebuilds the status from scratch. No printer gives NoPrinter, a BLE printer uses the
    /// monitoring engine, and other printers map the PiclBmpService session state. Any exception is
    /// logged and a Disconnected status is shown instead.
    /// </summary>
    public async Task UpdatePrinterStatusDetails()
    {
        try
        {
            // The current user-error severity is carried along in the new model's RawSeverity.
            var printerStatus = new PrinterStatusDetailsModel { RawSeverity = _userErrorSeverity };

            var sessionState = _piclBmpService.ServiceState;
            var partsDatabase = Common.GetPartsDb();

            if (_printerInformation is null)
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.NoPrinter;
                printerStatus.MessageTitle = "PrinterStatus_NoSelectedPrinter".Localize();
                printerStatus.Message = "PrinterStatus_NoSelectedPrinter_Description".Localize();
            }
            else if (BleGenericPrinterInformationHelper.IsBlePrinter(_printerInformation))
            {
                UpdateBlePrinterConnectionStatusDetails(printerStatus);
            }
            else
            {
                // SessionState.Connected still shows as Connecting. Only states outside the five
                // listed here count as initialized, and only those states get the supply and error
                // checks.
                if (sessionState == SessionState.Connecting || sessionState == SessionState.Connected)
                {
                    printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting;
                    printerStatus.MessageTitle = "PrinterStatus_Connecting".Localize();
                }
                else if (sessionState == SessionState.Disconnected || sessionState == SessionState.Disconnecting || sessionState == SessionState.ReadyToConnect)
                {
                    printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected;
                    printerStatus.MessageTitle = "PrinterStatus_Disconnected".Localize();
                }
                else
                {
                    printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connected;
                    printerStatus.MessageTitle = "PrinterStatus_Initialized".Localize();
                    printerStatus.Message = "PrinterStatus_Initialized_Description".Localize();
                    // Only BMP61 is marked non-AEPP on this path.
                    printerStatus.IsAeppPrinter = _printerInformation.DriverName != "BMP61";

                    UpdateConnectedPrinterStatus(partsDatabase, printerStatus);
                }
            }

            await UpdatePrinterStatusDetailsOnUiThread(printerStatus);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Failed to update printer status details.");
            await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
            {
                CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected,
                IsAeppPrinter = false,
                MessageTitle = "PrinterStatus_Disconnected".Localize()
            });
        }
    }

    /// <summary>
    /// Refines an already Connected status. It chooses at most one supply, ribbon or battery
    /// message, in a fixed priority order, and then lets printer-reported user-error text override
    /// that choice.
    /// </summary>
    private void UpdateConnectedPrinterStatus(PartsDatabase partsDatabase, PrinterStatusDetailsModel printerStatus)
    {
        // Y number 0 means unknown, so no database lookup is made.
        var loadedPart = _substrateYNumber == 0 ? null : partsDatabase.GetLabelPartByYNumber(_substrateYNumber.ToString(), true);

        // A mismatch needs an open design, a known Y number and a design default Y number. The
        // loaded part must then be missing or have a different name from the design's part.
        var showMismatch = ShowDifferentSupplyError
            && _substrateYNumber != 0
            && !string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber)
            && (loadedPart == null || loadedPart.Name != LabelDesignFile.Instance.PartInfo.Name);

        // A pre-printed design needs the exact Y number and not only the same part name. Example:
        // design default Y number 123, loaded 124, both parts with the same name, gives a
        // mismatch.
        if (!showMismatch && ShowDifferentSupplyError && loadedPart !=null)
        {
            if (!string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber) && LabelDesignFile.Instance.PartInfo.IsPrePrinted)
            {
                showMismatch = !string.Equals(LabelDesignFile.Instance.PartInfo.DefaultYNumber, _substrateYNumber.ToString(), StringComparison.OrdinalIgnoreCase);
            }
        }

        // Common.IsPartMismatchWithNewYNumber decides in the end. When the part is unknown it
        // receives an empty string instead of the Y number.
        if (showMismatch)
        {
            showMismatch =
                Common.IsPartMismatchWithNewYNumber(LabelDesignFile.Instance.PartInfo.DefaultYNumber, loadedPart != null ? _substrateYNumber.ToString() : string.Empty);
        }

        // The order of the chain sets priority: manual supply (Error), manual ribbon, supply
        // mismatch, colour mismatch, low supply, low ribbon, low battery. Example: supply at 10%
        // with the battery at 5% unplugged shows only the low-supply warning.
        if (SupplyName == ManualSupplyName)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
            printerStatus.MessageTitle = "ManualSupply_Detected".Localize();
            printerStatus.Message = "ManualSupply_Message".Localize();
        }
        else if (RibbonName == ManualSupplyName && _validRibbon)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "ManualRibbon_Detected".Localize();
            printerStatus.Message = "ManualRibbon_Message".Localize();
        }
        else if (showMismatch)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "PrinterStatus_SupplyMismatch".Localize();
            printerStatus.Message = "PrinterStatus_SupplyMismatch_Description".Localize();
            if (LabelDesignFile.Instance.PartInfo == null)
            {
                printerStatus.RemedyExplanationMessage = string.Empty;
            }
            else
            {
                printerStatus.RemedyExplanationMessage = string.Format("PrinterStatus_SupplyMismatch_Remedy".Localize(), LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(rp => string.Equals(rp.YNumber, LabelDesignFile.Instance.PartInfo.DefaultYNumber, StringComparison.OrdinalIgnoreCase))?.PartName);
            }
        }
        else if (LabelDesignFile.Instance.ApplicationType == AppDefaults.AppType.UsPipemarker && loadedPart?.Name == LabelDesignFile.Instance.PartInfo?.Name && SupplyColorTop != LabelDesignFile.Instance.UdfDesign?.FirstSide.BackColor.ToMauiColor())
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "PrinterStatus_ColorMismatch".Localize();
            printerStatus.Message = "PrinterStatus_ColorMismatch_Description".Localize();
            printerStatus.RemedyExplanationMessage = "PrinterStatus_ColorMismatch_Remedy".Localize();
        }
        else if (SupplyRemainingPercentage != null && SupplyRemainingPercentage < 15)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "PrinterStatus_SupplyLow".Localize();
            printerStatus.Message = "PrinterStatus_SupplyLow_Description".Localize();
            printerStatus.RemedyExplanationMessage = "PrinterStatus_SupplyLow_Remedy".Localize();
        }
        else if (_validRibbon && RibbonRemainingPercentage != null && RibbonRemainingPercentage < 15)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "PrinterStatus_RibbonLow".Localize();
            printerStatus.Message = "PrinterStatus_RibbonLow_Description".Localize();
            printerStatus.RemedyExplanationMessage = "PrinterStatus_RibbonLow_Remedy".Localize();
        }
        else if (!IsAcConnected && BatteryLevelPercentage is not null && BatteryLevelPercentage < 20)
        {
            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
            printerStatus.MessageTitle = "PrinterStatus_BatteryLow".Localize();
            printerStatus.Message = "PrinterStatus_BatteryLow_Description".Localize();
            printerStatus.RemedyExplanationMessage = "PrinterStatus_BatteryLow_Remedy".Localize();
        }

        // Any non-empty user-error field replaces the chosen status.
        // UserErrorSeverityToPrinterStatus turns the severity text into Error or Warning.
        if (!string.IsNullOrEmpty(_userErrorBody) || !string.IsNullOrEmpty(_userErrorRemedy) || !string.IsNullOrEmpty(_userErrorSeverity) || !string.IsNullOrEmpty(_userErrorTitle))
        {
            printerStatus.CurrentStatus = UserErrorSeverityToPrinterStatus(_userErrorSeverity);
            printerStatus.MessageTitle = _userErrorTitle;
            printerStatus.Message = _userErrorBody;
            printerStatus.RemedyExplanationMessage = _userErrorRemedy;
        }

        OnPropertyChanged(nameof(IsActivePrinterConnectionPicl));
        OnPropertyChanged(nameof(ShowPowerIcon));
    }

    /// <summary>
    /// Turns the time since PrinterConnectionHelper.LastNonAeppBidiCheck into a relative label.
    /// DateTime.MinValue means no check has happened yet, and the label is then empty.
    /// </summary>
    private void UpdateNonAeppPrinterStatusText()
    {
        if (PrinterConnectionHelper.LastNonAeppBidiCheck == DateTime.MinValue)
        {
            LastCheckedStatusText = string.Empty;
            return;
        }

        var span = DateTime.Now - PrinterConnectionHelper.LastNonAeppBidiCheck;

        // Buckets: up to 20 s, above 20 up to 55 s, 1 to under 2 minutes, and everything else.
        // Example: 57 s is 0.95 minutes, which falls through to the last branch and rounds to 1.
        if (span.TotalSeconds <= 20)
        {
            LastCheckedStatusText = "PrinterStatus_JustNow".Localize();
        }
        else if (span.TotalSeconds > 20 && span.TotalSeconds <= 55)
        {
            LastCheckedStatusText = "PrinterStatus_ThirtySecondsAgo".Localize();
        }
        else if (span.TotalMinutes >= 1 && span.TotalMinutes < 2)
        {
            LastCheckedStatusText = "PrinterStatus_MinutesAgo1".Localize();
        }
        else
        {
            // Math.Round rounds halves to even, so 150 s (2.5 minutes) shows as 2 and 210 s (3.5)
            // as 4.
            LastCheckedStatusText = string.Format("PrinterStatus_MinutesAgo".Localize(), Math.Round(span.TotalMinutes));
        }
    }

    /// <summary>
    /// Sends a new shutdown timeout under the shared busy flag. A call made while another command
    /// runs is dropped. A call with the current value does nothing, and an exception is logged and
    /// leaves the stored value unchanged.
    /// </summary>
    public async Task SetAutoShutoffInterval(int timeoutInMinutes)
    {
        lock (_busySendingBleCommandStatusLock)
        {
            if (_isBusySendingBleCommand)
            {
                return;
            }

            _isBusySendingBleCommand = true;
        }

        try
        {
            if (AutoShutoffTimeInMinutes == timeoutInMinutes)
            {
                return;
            }

            if (_printerInformation is null)
            {
                return;
            }

            // The stored value is updated even when the printer is not an IApolloPrinterToolkit
            // and nothing was sent.
            if (Helpers.PrinterConnectionHelper.CreatePrinter(_printerInformation) is IApolloPrinterToolkit printer)
            {
                await printer.SetPrinterShutdownTimeout(timeoutInMinutes);
            }

            AutoShutoffTimeInMinutes = timeoutInMinutes;
            OnPropertyChanged(nameof(AutoShutoffTimeInMinutesString));
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when setting auto-shutoff interval for printer.");
        }
        finally
        {
            lock (_busySendingBleCommandStatusLock)
            {
                _isBusySendingBleCommand = false;
            }
        }
    }

    /// <summary>
    /// Hides the loading spinner, then explains the failure. An ApolloPrintException maps its error
    /// detail to a popup, and any other exception gets a generic popup after a reload of a non-PICL
    /// selected printer.
    /// </summary>
    public async Task HandlePrintFailureAsync(PrintJobStatusEventArgs e)
    {
        await Common.CustomNavigation.HideLoadingSpinner();

        if (e.Exception is ApolloPrintException exception)
        {
            // The detailed popup is skipped entirely while another popup from this class is open.
            if (_isShowingPopupMessage)
            {
                return;
            }
            
            switch (exception.PrintJobOperation.ErrorDetail)
            {
                case PrintJobOperation.PrintJobErrorDetail.CutError:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_CutterJammed_Remedy".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.MediaIsInvalid:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_InvalidMedia_Remedy".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.SubstrateRemainingOut:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_SubstrateRemainingOut_Description".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.LowPowerError:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_LowPower_Description".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.PrintJobTooLarge:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrintOptions_PrintJobTooLarge".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.LeadingEdge:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_LeadingEdge_Description".Localize());
                    break;
                case PrintJobOperation.PrintJobErrorDetail.SubstrateStall:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_SubstrateStall_Description".Localize());
                    break;
                // Every unlisted error detail uses the substrate-out description.
                default:
                    await Common.CustomNavigation.OpenPopupMessage("Print_Error".Localize(), "PrinterStatus_SubstrateOut_Description".Localize());
                    break;
            }
        }
        else
        {
            // The reload is started without being awaited, so the popup can open before the
            // refreshed status arrives.
            if (AppSettings.SelectedPrinterInformation != null && !AppSettings.SelectedPrinterInformation.IsPiclEnabled)
            {
                LoadPrinterInformation(AppSettings.SelectedPrinterInformation);
            }

            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "PrintOptions_PrintErrorOccurred".Localize());
        }
    }

    /// <summary>
    /// Fills the given model from the current monitoring-engine state. For a connected PICL or BMP
    /// printer it runs UpdateConnectedPrinterStatus. For a plain BLE printer it pushes the latest
    /// BLE properties instead, which publish their own status.
    /// </summary>
    private void UpdateBlePrinterConnectionStatusDetails(PrinterStatusDetailsModel printerStatus)
    {
        var monitoringEngineState = BleMonitoringEngine.GetMonitoringEngineState();
        switch (monitoringEngineState)
        {
            case MonitoringEngineState.Looking:
            case MonitoringEngineState.Connecting:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting;
                printerStatus.MessageTitle = "PrinterStatus_Connecting".Localize();
                break;
            case MonitoringEngineState.Connected:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connected;
                printerStatus.MessageTitle = "PrinterStatus_Initialized".Localize();
                printerStatus.Message = "PrinterStatus_Initialized_Description".Localize();

                // With no BLE state yet, the model keeps its Connected values.
                if (_printerInformation.IsPiclEnabled || _printerInformation.IsBmpProtocol)
                {
                    PartsDatabase partsDatabase = Common.GetPartsDb();
                    UpdateConnectedPrinterStatus(partsDatabase, printerStatus);
                }
                else
                {
                    var blePiclState = BleMonitoringEngine.GetBlePiclState();
                    if (blePiclState is null)
                    {
                        break;
                    }

                    UpdateWithLatestBleProperties(_printerInformation, blePiclState);
                }

                break;
            case MonitoringEngineState.Disconnecting:
            case MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse:
            case MonitoringEngineState.MonitoringStoppedLostOwnership:
            case MonitoringEngineState.MonitoringStopped:
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected;
                printerStatus.MessageTitle = "PrinterStatus_Disconnected".Localize();
                break;
        }
    }

    /// <summary>
    /// One-shot check for a non-AEPP printer, run on a background thread. It shows Connecting,
    /// reads the loaded supply through PrinterConnectionHelper, and fills in supply, ribbon,
    /// colours and dimensions. It then shows a mismatch warning or Connected and starts the "last
    /// checked" timer.
    /// </summary>
    private async Task UpdateWithLatestPropertiesNonAEPPPrinter()
    {
        try
        {
            ShowLastCheckedStatusText = false;
            ShowSupplyColorUi = true;
            // The timer stops during the check, so the relative time is not refreshed while the
            // new check is running.
            _statusTimer.Stop();

            await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
            {
                CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connecting,
                IsAeppPrinter = false,
                MessageTitle = "PrinterStatus_Connecting".Localize()
            });

            var printerConnectionHelperResult = await PrinterConnectionHelper.LoadSupplyFromPrinterAndPartsDb(_printerInformation);

            var bidiPartInfo = printerConnectionHelperResult?.LoadedPartInfo;
            // No result means the printer could not be read, so both flags go invalid and the
            // status becomes Disconnected.
            if (bidiPartInfo is null)
            {
                _validSupply = false;
                _validRibbon = false;
                OnPropertyChanged(nameof(ValidSupply));
                OnPropertyChanged(nameof(ValidRibbon));
                await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
                {
                    CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected,
                    IsAeppPrinter = false,
                    MessageTitle = "PrinterStatus_Disconnected".Localize()
                });
                return;
            }

            // A reply without a part name is taken as unreadable media and gives a Warning rather
            // than a disconnect.
            if (string.IsNullOrWhiteSpace(bidiPartInfo.PartName))
            {
                _validSupply = false;
                _validRibbon = false;
                OnPropertyChanged(nameof(ValidSupply));
                OnPropertyChanged(nameof(ValidRibbon));
                await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
                {
                    CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning,
                    IsAeppPrinter = false,
                    MessageTitle = "PrinterStatus_InvalidMedia_Title".Localize(),
                    Message = "PrinterStatus_InvalidMedia_Description".Localize(),
                    RemedyExplanationMessage = "PrinterStatus_InvalidMedia_Remedy".Localize()
                });
                return;
            }

            _validSupply = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(ValidSupply));
            });

            _validRibbon = true;

            // Computed before SupplyName is overwritten, so LoadedSupplyChanged fires only for a
            // different part, compared case-insensitively.
            var supplyChanged = !bidiPartInfo.PartName.Equals(SupplyName, StringComparison.OrdinalIgnoreCase);
            SupplyName = bidiPartInfo.PartName;

            FirmwareVersion = bidiPartInfo.FirmwareVersion;
            OnPropertyChanged(nameof(FirmwareVersion));
            OnPropertyChanged(nameof(ShowFirmware));
            OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));

            await DeviceHelper.RunOnMainThreadAsync(() =>
            {
                // The part is cloned so that setting DefaultYNumber does not change the shared
                // database entry.
                var labelPart = Common.GetPartsDb().GetLabelPartByYNumber(bidiPartInfo.YNumber, true)?.Clone();
                if (labelPart != null)
                {
                    labelPart.DefaultYNumber = bidiPartInfo.YNumber;
                    var colors = labelPart.GetSupplyColorsByPart().Distinct().ToList();
                    if (colors.Count > 0)
                    {
                        SupplyColorTop = colors[0].ToMauiColor();
                    }

                    // Distinct colours of the part go top then bottom. A single colour fills both.
                    // With none, the top keeps its old value and the bottom copies it.
                    SupplyColorBottom = colors.Count > 1 ? colors[1].ToMauiColor() : SupplyColorTop;
                }
                else
                {
                    // Without a database part, the colour reported by the printer fills both
                    // halves.
                    SupplyColorTop = SupplyColorBottom = bidiPartInfo.LabelColor.ToMauiColor();
                }

                RibbonColor = bidiPartInfo.RibbonColors.First().ToMauiColor();

                // Cartridge printers, and ribbons without a part number, show the generic
                // localized ribbon label.
                RibbonName = IsCartridgeBasedPrinter || string.IsNullOrEmpty(bidiPartInfo.RibbonPartNumber) ? "LabelSetupPage_RibbonColor".Localize() : bidiPartInfo.RibbonPartNumber;

                OnPropertyChanged(nameof(ValidRibbon));

                // Percentages exist only when the returned data is BmpData. Other data leave the
                // previous values.
                if (bidiPartInfo.BiDiData is BmpData bmpData)
                {
                    SupplyRemainingPercentage = bmpData.SupplyRemainingPercentage;
                    RibbonRemainingPercentage = bmpData.RibbonRemainingPercentage;
                }
            });

            var partsDb = Common.GetPartsDb();
            // A leading Y or y is trimmed for this lookup, so "y123" is looked up as "123". The
            // earlier colour lookup used the untrimmed Y number.
            var label = partsDb.GetLabelPartByYNumber(bidiPartInfo.YNumber.TrimStart('Y', 'y'), true);

            if (label != null)
            {
                // Width and height are divided by 10000.0 here, unlike the 1000.0 on the PICL and
                // BMP paths.
                SupplyDimensions = BuildSupplyDimensionString(label.Width / 10000.0, label.Height / 10000.0, label.IsContinuous);
            }

            // A custom part that is not yet in the custom parts database asks the user. Accepting
            // adds it, and the check continues after the popup returns.
            if (label != null && label.IsCustom && Common.GetCustomPartsDb().Parts.All(p => p.Name != label.Name))
            {
                await Common.CustomNavigation.OpenPopupMessage(
                    "CustomSupplyDetectedMessageCaption".Localize(),
                    string.Format("CustomSupplyDetectedMessageText".Localize(), label.Name),
                    "CONTINUE".Localize(),
                    acceptAction: () =>
                    {
                        Common.AddUnknownPartAsCustom(label);
                    });
            }


            // Same mismatch rules as UpdateConnectedPrinterStatus. There is no zero Y number guard
            // here, and a pre-printed comparison runs even when no part was found.
            var part = _validSupply ? partsDb.GetLabelPartByYNumber(bidiPartInfo.YNumber, true) : null;
            var showMismatch = ShowDifferentSupplyError
                && !string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber)
                && (part?.Name != LabelDesignFile.Instance.PartInfo?.Name);

            if (!showMismatch && ShowDifferentSupplyError)
            {
                if (!string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber) && LabelDesignFile.Instance.PartInfo.IsPrePrinted)
                {
                    showMismatch = !string.Equals(LabelDesignFile.Instance.PartInfo.DefaultYNumber, bidiPartInfo.YNumber, StringComparison.OrdinalIgnoreCase);
                }
            }

            if (showMismatch)
            {
                showMismatch =
                    Common.IsPartMismatchWithNewYNumber(LabelDesignFile.Instance.PartInfo.DefaultYNumber, part != null ? bidiPartInfo.YNumber : string.Empty);
            }

            if (showMismatch)
            {
                var remedyExplanationMessage = string.Empty;

                if (LabelDesignFile.Instance.PartInfo != null)
                {
                    remedyExplanationMessage =
                        String.Format("PrinterStatus_SupplyMismatch_Remedy".Localize(),

                        LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(rp => String.Equals(rp.YNumber, LabelDesignFile.Instance.PartInfo.DefaultYNumber, StringComparison.OrdinalIgnoreCase))?.PartName);
                }

                await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
                {
                    CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning,
                    IsAeppPrinter = false,
                    MessageTitle = "PrinterStatus_SupplyMismatch".Localize(),
                    Message = "PrinterStatus_SupplyMismatch_Description".Localize(),
                    RemedyExplanationMessage = remedyExplanationMessage
                });
            }
            else
            {
                // The "last checked" text and timer start only on success. A mismatch warning
                // leaves them off.
                UpdateNonAeppPrinterStatusText();
                ShowLastCheckedStatusText = true;
                _statusTimer.Start(true);
                await UpdatePrinterStatusDetailsOnUiThread(new PrinterStatusDetailsModel
                {
                    CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connected,
                    IsAeppPrinter = false,
                    MessageTitle = "PrinterStatus_Initialized".Localize(),
                    Message = "PrinterStatus_Initialized_Description".Localize()
                });
            }

            // Raised last, after the status is published, with the Y number reported by the
            // printer.
            if (supplyChanged)
            {
                LoadedSupplyChanged?.Invoke(this, bidiPartInfo.YNumber);
            }
        }
        catch (Exception ex)
        {
            // The fallback status is assigned directly on the main thread and bypasses
            // UpdatePrinterStatusDetailsOnUiThread, so it never shows a snackbar.
            ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while updating printer status for non-AEPP printer.");
            _validSupply = false;
            _validRibbon = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(ValidSupply));
                PrinterStatusDetails = new PrinterStatusDetailsModel
                {
                    CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Disconnected,
                    IsAeppPrinter = false,
                    MessageTitle = "PrinterStatus_Disconnected".Localize()
                };
            });
        }
    }

    /// <summary>
    /// Turns one BLE state snapshot into status, supply, ribbon, battery and firmware values. Error
    /// flags are checked in a fixed order and the first one set wins. The supply is identified
    /// unless the media is invalid, and the model is published at the end.
    /// </summary>
    private void UpdateWithLatestBleProperties(PrinterInformation printerInformation, BlePiclState blePiclState)
    {
        try
        {
            // Events for any other printer, compared case-insensitively by name, are ignored. So
            // are all events while no printer is selected.
            if (_printerInformation is null || !printerInformation.Name.Equals(_printerInformation?.Name, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Clearing the user-error fields keeps text left over from a PICL update out of later
            // status recomputes.
            _userErrorSeverity = null;
            _userErrorTitle = null;
            _userErrorBody = null;
            _userErrorRemedy = null;

            // Passed to UpdatePrinterStatusDetailsOnUiThread as onlyShowSnackbarOnWarningOrError.
            // Only the low-battery branch below sets it to false.
            var runStandardBlePiclPropertyChecks = true;
            var hasError = false;
            var hasInvalidMedia = false;
            
            var printerStatus = new PrinterStatusDetailsModel
            {
                CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Connected,
                MessageTitle = "PrinterStatus_Initialized".Localize(),
                Message = "PrinterStatus_Initialized_Description".Localize()
            };

            // First match wins: cut, substrate remaining out, invalid media, low power, leading
            // edge, stall, head open, substrate out. Example: cut and head-open errors set
            // together report only the cut error.
            if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.CutError))
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_CutterJammed_Title".Localize();
                printerStatus.Message = "PrinterStatus_CutterJammed_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_CutterJammed_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.SubstrateRemainingOut))
            {
                _validSupply = false;
                OnPropertyChanged(nameof(ValidSupply));
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_SubstrateRemainingOut_Title".Localize();
                printerStatus.Message = "PrinterStatus_SubstrateRemainingOut_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_SubstrateRemainingOut_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.MediaIsInvalid))
            {
                hasInvalidMedia = true;
                _validSupply = false;
                _validRibbon = false;
                OnPropertyChanged(nameof(ValidSupply));
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_InvalidMedia_Title".Localize();
                printerStatus.Message = "PrinterStatus_InvalidMedia_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_InvalidMedia_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.LowPowerError))
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_LowPower_Title".Localize();
                printerStatus.Message = "PrinterStatus_LowPower_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_LowPower_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.LeadingEdgeError))
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_LeadingEdge_Title".Localize();
                printerStatus.Message = "PrinterStatus_LeadingEdge_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_LeadingEdge_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.SubstrateStallError))
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_SubstrateStall_Title".Localize();
                printerStatus.Message = "PrinterStatus_SubstrateStall_Description".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_SubstrateStall_Remedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.HeadOpenError))
            {
                printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                printerStatus.MessageTitle = "PrinterStatus_HeadOpen_ErrorTitle".Localize();
                printerStatus.Message = "PrinterStatus_HeadOpen_ErrorBody".Localize();
                printerStatus.RemedyExplanationMessage = "PrinterStatus_HeadOpen_ErrorRemedy".Localize();
                hasError = true;
            }
            else if (BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.SubstrateOutError))
            {
                // Drivers whose errors cannot be dismissed get a normal Error status. Otherwise
                // the user is offered a popup that clears the error on the printer.
                if (_printerInformation?.PrinterData.HasDismissableError == false)
                {
                    _validSupply = false;
                    OnPropertyChanged(nameof(ValidSupply));
                    printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Error;
                    printerStatus.MessageTitle = "PrinterStatus_SubstrateOut".Localize();
                    printerStatus.Message = "PrinterStatus_SubstrateOut_Description".Localize();
                    printerStatus.RemedyExplanationMessage = "PrinterStatus_SubstrateOut_Remedy".Localize();
                    hasError = true;
                }
                else
                {
                    // The dismissable case marks hasError but leaves the status Connected. The
                    // popup, not the status, tells the user.
                    hasError = true;

                    // While a popup is open the whole update stops here, so firmware, battery and
                    // supply values from this snapshot are not applied.
                    if (_isShowingPopupMessage)
                    {
                        return;
                    }

                    _isShowingPopupMessage = true;

                    // Not awaited. The accept action clears dismissable errors on Apollo printers
                    // and always releases the popup flag in finally.
                    Common.CustomNavigation.OpenPopupMessage("PrinterStatus_SubstrateOut".Localize(), "PrinterStatus_SubstrateOut_Description".Localize() + Environment.NewLine + "PrinterStatus_SubstrateOut_Remedy".Localize(), "Dismiss".Localize(), acceptAction: async () =>
                    {
                        try
                        {
                            if (Helpers.PrinterConnectionHelper.CreatePrinter(_printerInformation) is PE.Ble.IApolloPrinterToolkit printer)
                            {
                                await printer.ClearDismissableErrors();
                            }
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to clear substrate out error.");
                        }
                        finally
                        {
                            _isShowingPopupMessage = false;
                        }
                    }).SafeFireAndForget(ex =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when showing popup for substrate out.");
                    });
                }
            }

            if (blePiclState.TryGetValue(BlePiclState.PropertyKey.FirmwareVersion, out BlePiclState.StringPiclValue printerFirmwareVersion))
            {
                FirmwareVersion = printerFirmwareVersion.Value;
            }

            // Only applied when the printer reports a value, so a missing or null timeout keeps
            // the last known setting.
            if (blePiclState.TryGetValue(BlePiclState.PropertyKey.ShutdownTimeoutInMins, out BlePiclState.IntegerPiclValue printerShutdownTimeout) && printerShutdownTimeout?.Value != null)
            {
                AutoShutoffTimeInMinutes = printerShutdownTimeout.Value.Value;
            }


            IsAcConnected = BlePiclState.IsPropertyTrue(blePiclState, BlePiclState.PropertyKey.BatteryACConnected);

            if (blePiclState.TryGetValue(BlePiclState.PropertyKey.BatteryChargeStatus, out BlePiclState.StringPiclValue printerBatteryLevel) && !string.IsNullOrWhiteSpace(printerBatteryLevel.Value))
            {
                // Named levels map to fixed percentages: high 100, mediumabove 75, medium 50, low
                // 11. Any other text gives 9. Only that fallback is below the warning threshold of
                // 10.
                switch (printerBatteryLevel.Value.ToLower())
                {
                    case "high":
                        BatteryLevelPercentage = 100;
                        break;
                    case "mediumabove":
                        BatteryLevelPercentage = 75;
                        break;
                    case "medium":
                        BatteryLevelPercentage = 50;
                        break;
                    case "low":
                        BatteryLevelPercentage = 11;
                        break;
                    default:
                        BatteryLevelPercentage = 9;
                        break;
                }

                // At 10 or more the shared warned flag is reset, so a later drop can warn again.
                if (BatteryLevelPercentage >= 10)
                {
                    _lastPrinterWarnedThatBatteryIsLow = new Tuple<string, bool>(printerInformation.Name, false);
                }
                else
                {
                    // With no error yet, a low battery becomes a Warning, which shows its snackbar
                    // once per message change.
                    if (!hasError && BatteryLevelPercentage < 10)
                    {
                        printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
                        printerStatus.MessageTitle = "PrinterStatus_BatteryLow".Localize();
                        printerStatus.Message = "PrinterStatus_BatteryLow_Description".Localize();
                        printerStatus.RemedyExplanationMessage = "PrinterStatus_BatteryLow_Remedy".Localize();
                        hasError = true;
                    }
                    else if (BatteryLevelPercentage < 10 && !_lastPrinterWarnedThatBatteryIsLow.Item2 && printerStatus.CurrentStatus != PrinterStatusDetailsModel.PrinterStatus.Error)
                    {
                        // Reached only when hasError is already set. With the status not Error
                        // that is the dismissable substrate-out case, which stays Connected. The
                        // first time, the printer is marked as warned, and the status is published
                        // with the warning-only snackbar filter turned off.
                        runStandardBlePiclPropertyChecks = false;
                        _lastPrinterWarnedThatBatteryIsLow = new Tuple<string, bool>(printerInformation.Name, true);
                    }
                }
            }

            // Invalid media skips the percentage and part identification, so the supply stays
            // invalid as set above.
            if (!hasInvalidMedia)
            {
                if (blePiclState.TryGetValue(BlePiclState.PropertyKey.SubstrateRemainingPercent, out BlePiclState.IntegerPiclValue substrateRemainingPercentage) && substrateRemainingPercentage.Value != null)
                {
                    SupplyRemainingPercentage = substrateRemainingPercentage.Value.Value;
                }

                var partIdentifiedPart = blePiclState.IdentifiedPart;

                // Created on first need and reused for every later snapshot.
                _apolloPartIdentifier ??= new ApolloPartIdentifier(Common.GetPartsDb());

                // Writes _validSupply and _validRibbon directly through out parameters. A false
                // result leaves supply name, colours and dimensions untouched.
                if (_apolloPartIdentifier.ProcessBleIdentifiedPart(partIdentifiedPart, out _validSupply, out _validRibbon, out string partName, out double width, out double height, out System.Drawing.Color? supplyColor, out System.Drawing.Color? ribbonColor, out string yNumber))
                {
                    var supplyChanged = !partName.Equals(SupplyName, StringComparison.InvariantCultureIgnoreCase);
                    
                    SupplyName = partName;

                    // A height of 0 becomes null, so only the width is shown, for example "2 in"
                    // rather than "2 in x 0 in".
                    SupplyDimensions = _validSupply ? BuildSupplyDimensionString(width, height == 0 ? null : height, false) : string.Empty;

                    // No identified supply colour hides the swatch instead of showing a stale
                    // colour.
                    if (supplyColor != null)
                    {
                        ShowSupplyColorUi = true;
                        SupplyColorTop = SupplyColorBottom = supplyColor.Value.ToMauiColor();
                    }
                    else
                    {
                        ShowSupplyColorUi = false;
                    }

                    if (_validRibbon && ribbonColor != null)
                    {
                        RibbonColor = ribbonColor.Value.ToMauiColor();
                    }
                    
                    // The mismatch check runs only when no error was found. The dimensions are
                    // rebuilt with the part's continuous flag once the part is found.
                    if (!hasError)
                    {
                        var partsDatabase = Common.GetPartsDb();
                        var part = _validSupply ? partsDatabase.GetLabelPartByYNumber(yNumber, true) : null;

                        if (part != null)
                        {
                            SupplyDimensions = BuildSupplyDimensionString(width, height == 0 ? null : height, part.IsContinuous);
                        }

                        // Same mismatch rules as the other paths, but gated on a known Y number
                        // instead of ShowDifferentSupplyError.
                        var showMismatch = yNumber != null 
                                           && !string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber) &&
                                           (part == null || part.Name != LabelDesignFile.Instance.PartInfo?.Name);

                        if (!showMismatch && part != null)
                        {
                            if (!string.IsNullOrEmpty(LabelDesignFile.Instance?.PartInfo?.DefaultYNumber) &&
                                LabelDesignFile.Instance.PartInfo.IsPrePrinted)
                            {
                                showMismatch = !string.Equals(LabelDesignFile.Instance.PartInfo.DefaultYNumber, yNumber, StringComparison.OrdinalIgnoreCase);
                            }

                        }

                        if (showMismatch)
                        {
                            showMismatch = Common.IsPartMismatchWithNewYNumber(LabelDesignFile.Instance.PartInfo.DefaultYNumber, part != null ? yNumber : string.Empty);
                        }

                        if (showMismatch)
                        {
                            printerStatus.CurrentStatus = PrinterStatusDetailsModel.PrinterStatus.Warning;
                            printerStatus.MessageTitle = "PrinterStatus_SupplyMismatch".Localize();
                            printerStatus.Message = "PrinterStatus_SupplyMismatch_Description".Localize();
                            if (LabelDesignFile.Instance.PartInfo == null)
                            {
                                printerStatus.RemedyExplanationMessage = string.Empty;
                            }
                            else
                            {
                                printerStatus.RemedyExplanationMessage = string.Format("PrinterStatus_SupplyMismatch_Remedy".Localize(), LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(rp => string.Equals(rp.YNumber, LabelDesignFile.Instance.PartInfo.DefaultYNumber, StringComparison.OrdinalIgnoreCase))?.PartName);
                            }
                        }
                    }
                    
                    if (supplyChanged)
                    {
                        LoadedSupplyChanged?.Invoke(this, yNumber);
                    }
                }
            }

            // Raised for every snapshot, because the flags may have been written through out
            // parameters without any notification.
            OnPropertyChanged(nameof(ValidSupply));
            OnPropertyChanged(nameof(ValidRibbon));
            OnPropertyChanged(nameof(CanPrint));

            // Not awaited, so the method returns before the status reaches the UI.
            UpdatePrinterStatusDetailsOnUiThread(printerStatus, runStandardBlePiclPropertyChecks);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error while processing BLE PICL properties.");
        }
    }

    /// <summary>
    /// Handles BiDiPropertiesChanged and is also called directly. A PICL printer applies the key
    /// and value pairs from the service. A BMP printer reads a structured record and turns its
    /// error bits into user-error text. Both raise LoadedSupplyChanged when the Y number changes.
    /// </summary>
    private async void UpdateWithLatestPiclBmpProperties(object sender, EventArgs e)
    {
        if (_printerInformation is null)
        {
            return;
        }

        var supplyChanged = false;

        if (_printerInformation.IsPiclEnabled)
        {
            var bidiResponses = _piclBmpService?.GetLatestBidiProperties();

            // Refreshed before the empty check, so the colour UI follows the current names even
            // when no properties arrive.
            ShowSupplyColorUi = SupplyName != ManualSupplyName;
            ShowRibbonColorUi = RibbonName != ManualSupplyName;

            ShowPower = true;
            OnPropertyChanged(nameof(ShowPower));

            // No properties returns early, but only after ShowPower has been set.
            if (bidiResponses is null || bidiResponses.Length == 0)
            {
                return;
            }

            // All property writes happen on the main thread, because they raise notifications that
            // bound controls use.
            await DeviceHelper.RunOnMainThreadAsync(() =>
            {
                var supplyDimensionsChanged = false;
                var showSubstrateOutError = false;

                // Each value passes through two separate chains. The first handles ribbon keys,
                // and the second handles everything else. Since the keys differ, at most one
                // branch in total matches.
                foreach (var bidiValue in bidiResponses)
                {
                    if (bidiValue.EqualTo(PICLProperties.RibbonPartNumber))
                    {
                        RibbonName = bidiValue.Value;
                    }
                    else if (bidiValue.EqualTo(PICLProperties.RibbonColor))
                    {
                        if (int.TryParse(bidiValue.Value, out var ribbonColourValue))
                        {
                            RibbonColor = ribbonColourValue.ToColor().ToMauiColor();
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.RibbonRemaining))
                    {
                        if (int.TryParse(bidiValue.Value, out var ribbonRemaining))
                        {
                            RibbonRemaining = ribbonRemaining;
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.RibbonRemainingPercent))
                    {
                        if (int.TryParse(bidiValue.Value, out var ribbonRemainingPercentage))
                        {
                            RibbonRemainingPercentage = ribbonRemainingPercentage;
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.RibbonIsInvalid))
                    {
                        // The property reports invalidity, so it is inverted. A blank RibbonName
                        // forces the ribbon invalid regardless of the reply.
                        if(bool.TryParse(bidiValue.Value, out var validRibbon))
                        {
                            _validRibbon = !bool.Parse(bidiValue.Value);
                            if (string.IsNullOrEmpty(RibbonName))
                            {
                                _validRibbon = false;
                            }
                        
                            OnPropertyChanged(nameof(ValidRibbon));
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstrateIsDirectThermal))
                    {
                        // A direct-thermal substrate marks the ribbon invalid. A false value
                        // leaves it as it was.
                        if (bool.TryParse(bidiValue.Value, out var isDirectThermal))
                        {
                            if (isDirectThermal)
                            {
                                _validRibbon = false;
                                OnPropertyChanged(nameof(ValidRibbon));
                            }
                        }
                    }

                    // A ROM id of "0" or "Invalid Value" is shown as empty.
                    if (bidiValue.EqualTo(PICLProperties.RibbonRomId))
                    {
                        RibbonRomId = bidiValue.Value.Equals("0") || bidiValue.Value.Equals("Invalid Value") ? string.Empty : bidiValue.Value;
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstratePartNumber))
                    {
                        SupplyName = _printerInformation != null ? bidiValue.Value : string.Empty;
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstrateYNumber))
                    {
                        // Only a parsed, different Y number counts as a change. It also forces a
                        // full status recompute after the loop.
                        if (int.TryParse(bidiValue.Value, out var substrateYNumber) && _substrateYNumber != substrateYNumber)
                        {
                            _substrateYNumber = substrateYNumber;
                            supplyChanged = true;
                            showSubstrateOutError = true;
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstrateLabelColor))
                    {
                        if (int.TryParse(bidiValue.Value, out var argb))
                        {
                            // Uses the Y number held at this point in the loop, so a new Y number
                            // that comes later in the same batch is not used for this colour.
                            var part = Common.GetPartsDb().GetLabelPartByYNumber(_substrateYNumber.ToString(), true)?.Clone();
                            if (part != null)
                            {
                                part.DefaultYNumber = _substrateYNumber.ToString();
                                var colors = part.GetSupplyColorsByPart().Distinct().ToList();
                                if (colors.Count > 0)
                                {
                                    SupplyColorTop = colors[0].ToMauiColor();
                                }

                                SupplyColorBottom = colors.Count > 1 ? colors[1].ToMauiColor() : SupplyColorTop;
                            }
                            else
                            {
                                SupplyColorTop = SupplyColorBottom = argb.ToColor().ToMauiColor();
                            }
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstrateWidth))
                    {
                        // A dimension change is only recorded here. The string is rebuilt once
                        // after the loop.
                        if (int.TryParse(bidiValue.Value, out var substrateWidth) && _substrateWidth != substrateWidth)
                        {
                            supplyDimensionsChanged = true;
                            _substrateWidth = substrateWidth;
                        }
                    }
                    else if (bidiValue.EqualTo(PICLProperties.SubstrateHeight))
                    {
                        if (int.TryParse(bidiValue.Value, out var substrateHeight) && _substrateHeight != substrateHeight)
                        {
                            supplyDimensionsChanged = true;
                            _substrateHeight = substrateHeight;
                        }
                    }
                    else
                    {
                        // This check stands apart from the else-if chain below, so a
                        // SubstrateRemaining key also runs through the chain, where nothing
                        // matches it.
                        if (bidiValue.EqualTo(PICLProperties.SubstrateRemaining) && int.TryParse(bidiValue.Value, out var substrateRemaining))
                        {
                            SupplyRemaining = substrateRemaining;
                        }

                        if (bidiValue.EqualTo(PICLProperties.SubstrateRemainingPercent))
                        {
                            if (int.TryParse(bidiValue.Value, out var substrateRemainingPercentage))
                            {
                                SupplyRemainingPercentage = substrateRemainingPercentage;
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.SubstrateIsInvalid))
                        {
                            if (bool.TryParse(bidiValue.Value, out var hasInvalidSubstrate))
                            {
                                _validSupply = !hasInvalidSubstrate;
                                OnPropertyChanged(nameof(ValidSupply));
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.SubstrateRomId))
                        {
                            SupplyRomId = bidiValue.Value.Equals("0") || bidiValue.Value.Equals("Invalid Value") ? string.Empty : bidiValue.Value;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.SubstrateIsTearoff))
                        {
                            if (bool.TryParse(bidiValue.Value, out var tearOff))
                            {
                                SupplyIsTearoff = tearOff;
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.PerMainAndAppsDisplayedErrorBody))
                        {
                            // Every displayed-error field, whether from the apps or the main
                            // editor, is stored and forces a recompute. An empty value still
                            // counts as an update.
                            _userErrorBody = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.PerMainAndAppsDisplayedErrorRemedy))
                        {
                            _userErrorRemedy = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.PerMainAndAppsDisplayedErrorSeverity))
                        {
                            _userErrorSeverity = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.PerMainAndAppsDisplayedErrorTitle))
                        {
                            _userErrorTitle = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.MainEditorDisplayedErrorBody))
                        {
                            // Turns the escaped line-break text sent by the printer into a real
                            // CRLF in the error body.
                            _userErrorBody = bidiValue.Value.Replace("\\\\r\\\\n", "\r\n");
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.MainEditorDisplayedErrorRemedy))
                        {
                            _userErrorRemedy = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.MainEditorDisplayedErrorSeverity))
                        {
                            _userErrorSeverity = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.MainEditorDisplayedErrorTitle))
                        {
                            _userErrorTitle = bidiValue.Value;
                            showSubstrateOutError = true;
                        }
                        else if (bidiValue.EqualTo(PICLProperties.BatteryChargePercentage))
                        {
                            if (int.TryParse(bidiValue.Value, out var batteryLevelPercentage))
                            {
                                // Capped at 100 here, and then floored at 2 by the setter.
                                BatteryLevelPercentage = Math.Min(batteryLevelPercentage, 100);
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.AcConnected))
                        {
                            if (bool.TryParse(bidiValue.Value, out var acConnected))
                            {
                                IsAcConnected = acConnected;
                                OnPropertyChanged(nameof(IsAcConnected));
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.FirmwareVersion))
                        {
                            if (FirmwareVersion != bidiValue.Value)
                            {
                                FirmwareVersion = bidiValue.Value;
                                OnPropertyChanged(nameof(FirmwareVersion));
                                OnPropertyChanged(nameof(ShowFirmware));
                                OnPropertyChanged(nameof(PrinterSupportsSendingStoreOnPrinterCommands));
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.FileRevisionY))
                        {
                            // Both Y-file and YB-file revisions feed the same YBFileVersion, and
                            // "Invalid Value" is ignored. When both arrive, the later one in the
                            // batch wins.
                            if (YBFileVersion != bidiValue.Value && bidiValue.Value != "Invalid Value")
                            {
                                YBFileVersion = bidiValue.Value;
                                OnPropertyChanged(nameof(YBFileVersion));
                                OnPropertyChanged(nameof(ShowYBFile));
                            }
                        }
                        else if (bidiValue.EqualTo(PICLProperties.FileRevisionYB))
                        {
                            if (YBFileVersion != bidiValue.Value && bidiValue.Value != "Invalid Value")
                            {
                                YBFileVersion = bidiValue.Value;
                                OnPropertyChanged(nameof(YBFileVersion));
                                OnPropertyChanged(nameof(ShowYBFile));
                            }
                        }
                    }
                }

                // Divided by 1000.0. Example: width 2000 and height 1000 give 2.0 and 1.0. The
                // database decides whether the supply is shown as continuous.
                if (supplyDimensionsChanged)
                {
                    var isContinuous = Common.GetPartsDb().GetLabelPartByYNumber(_substrateYNumber.ToString(), true)?.IsContinuous ?? false;
                    SupplyDimensions = BuildSupplyDimensionString(_substrateWidth / 1000.0, _substrateHeight / 1000.0, isContinuous);
                }

                // Recomputes the full status, with the new user-error text and supply, after all
                // values are applied. It is started without being awaited.
                if (showSubstrateOutError)
                {
                    UpdatePrinterStatusDetails();
                }
            });

            // Raised after the main-thread block has finished, with the new Y number as a string.
            if (supplyChanged)
            {
                LoadedSupplyChanged?.Invoke(this, _substrateYNumber.ToString());
                supplyChanged = false;
            }
        }
        // Devices which use BMP but not via Picl
        else if (_printerInformation.IsBmpProtocol)
        {
            // BMP printers that do not use PICL provide one structured record instead of key and
            // value pairs.
            var bidiResponses = _piclBmpService?.GetLatestBMPBidiProperties();

            ShowSupplyColorUi = true;

            if (bidiResponses is null)
            {
                return;
            }

            // M710/M610 records with a structure version below 1 are ignored whole.
            if (bidiResponses is BmpM710M610Data { StructureVersion: < 1 })
            {
                return;
            }

            // Records the time of this read, which UpdateNonAeppPrinterStatusText uses for its
            // relative label.
            PrinterConnectionHelper.LastNonAeppBidiCheck = DateTime.Now;

            await DeviceHelper.RunOnMainThreadAsync(() =>
            {
                var supplyDimensionsChanged = false;
                var showSubstrateOutError = false;

                // Non-cartridge printers show the ribbon part number when one is given. Otherwise
                // the generic ribbon label is shown.
                RibbonName = !IsCartridgeBasedPrinter && !string.IsNullOrEmpty(bidiResponses.RibbonPartNumber) ? bidiResponses.RibbonPartNumber : "LabelSetupPage_RibbonColor".Localize();
                RibbonColor = bidiResponses.RibbonColor.ToMauiColor();
                RibbonRemainingPercentage = bidiResponses.RibbonRemainingPercentage;

                if (bidiResponses is BmpM710M610Data bmpM710M610Data)
                {
                    // The two validity flags come from bits of PrinterErrorStatus. The same bits
                    // also feed the error messages below.
                    _validRibbon = (bmpM710M610Data.PrinterErrorStatus & 0x10) == 0;
                    OnPropertyChanged(nameof(ValidRibbon));
                    _validSupply = (bmpM710M610Data.PrinterErrorStatus & 0x20) == 0;
                    OnPropertyChanged(nameof(ValidSupply));
                    BatteryLevelPercentage = Math.Min(bmpM710M610Data.BatteryChargePercent, 100);
                    IsAcConnected = bmpM710M610Data.IsCharging;
                    OnPropertyChanged(nameof(IsAcConnected));
                    ShowPower = true;
                    OnPropertyChanged(nameof(ShowPower));

                    // Error bits are tested from 0x01 upward, and each later test requires that no
                    // earlier one matched, so the lowest set bit wins. Example: a status of 0x06
                    // reports the 0x02 message and ignores 0x04.
                    if ((bmpM710M610Data.PrinterErrorStatus & 0x01) != 0)
                    {
                        _userErrorBody = "PrinterStatus_HeadOpen_ErrorBody".Localize();
                        _userErrorRemedy = "PrinterStatus_HeadOpen_ErrorRemedy".Localize();
                        _userErrorTitle = "PrinterStatus_HeadOpen_ErrorTitle".Localize();
                        // The localized "Error" text is stored as severity, which is why
                        // UserErrorSeverityToPrinterStatus also accepts the localized form.
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x02) != 0)
                    {
                        _userErrorBody = "PrinterStatus_SubstrateRemainingOut_Description".Localize();
                        _userErrorRemedy = "PrinterStatus_SubstrateRemainingOut_Remedy".Localize();
                        _userErrorTitle = "PrinterStatus_SubstrateRemainingOut_Title".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x04) != 0)
                    {
                        _userErrorBody = "PrinterStatus_OutOfRibbon_ErrorBody".Localize();
                        _userErrorRemedy = "PrinterStatus_OutOfRibbon_ErrorRemedy".Localize();
                        _userErrorTitle = "PrinterStatus_OutOfRibbon_ErrorTitle".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x08) != 0)
                    {
                        _userErrorBody = "PrinterStatus_NoMediaInstalled_ErrorBody".Localize();
                        _userErrorRemedy = "PrinterStatus_NoMediaInstalled_ErrorRemedy".Localize();
                        _userErrorTitle = "PrinterStatus_NoMediaInstalled_ErrorTitle".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x10) != 0)
                    {
                        _userErrorBody = "PrinterStatus_NoRibbonInstalled_ErrorBody".Localize();
                        _userErrorRemedy = "PrinterStatus_NoRibbonInstalled_ErrorRemedy".Localize();
                        _userErrorTitle = "PrinterStatus_NoRibbonInstalled_ErrorTitle".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x20) != 0)
                    {
                        _userErrorBody = "PrinterStatus_InvalidMedia_Description".Localize();
                        _userErrorRemedy = "PrinterStatus_InvalidMedia_Remedy".Localize();
                        _userErrorTitle = "PrinterStatus_InvalidMedia_Title".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x40) != 0)
                    {
                        var ribbonColorDescription = string.Empty;
                        // Looks up the localized name of the current ribbon colour in the parts
                        // database. With no match the remedy text gets an empty colour name.
                        if (Common.GetPartsDb().RibbonColors.Any(r => r.Color == RibbonColor.ToCymeNiaColor()))
                        {
                            ribbonColorDescription = Common.GetPartsDb().RibbonColors.FirstOrDefault(r => r.Color == RibbonColor.ToCymeNiaColor()).GetLocalizedColor(AppSettings.SelectedLanguage.PartsDatabaseCultureCode);
                        }

                        _userErrorBody = "PrinterStatus_SupplyAndRibbonMismatch_Description".Localize();
                        if (LabelDesignFile.Instance.PartInfo == null)
                        {
                            _userErrorRemedy = string.Empty;
                        }
                        else
                        {
                            _userErrorRemedy = string.Format("PrinterStatus_SupplyAndRibbonMismatch_Remedy".Localize(), LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(rp => string.Equals(rp.YNumber, LabelDesignFile.Instance.PartInfo.DefaultYNumber, StringComparison.OrdinalIgnoreCase))?.PartName, ribbonColorDescription);
                        }

                        _userErrorTitle = "PrinterStatus_SupplyAndRibbonMismatch".Localize();
                        // The localized "Info" severity turns into a Warning, not an Error, so
                        // printing stays allowed.
                        _userErrorSeverity = "Info".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x80) != 0)
                    {
                        _userErrorBody = "PrinterStatus_CutterJammed_Description".Localize();
                        _userErrorRemedy = "PrinterStatus_CutterJammed_Remedy".Localize();
                        _userErrorTitle = "PrinterStatus_CutterJammed_Title".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                    if (!showSubstrateOutError && (bmpM710M610Data.PrinterErrorStatus & 0x100) != 0)
                    {
                        _userErrorBody = "PrinterStatus_BatteryLow_Description".Localize();
                        _userErrorRemedy = "PrinterStatus_BatteryLow_Remedy".Localize();
                        _userErrorTitle = "PrinterStatus_BatteryLow".Localize();
                        _userErrorSeverity = "Error".Localize();
                        showSubstrateOutError = true;
                    }
                }
                else
                {
                    // Records other than M710/M610 carry no power or error bits, so power is
                    // hidden and both supply and ribbon count as valid.
                    ShowPower = false;
                    OnPropertyChanged(nameof(ShowPower));

                    _validSupply = _validRibbon = true;
                    OnPropertyChanged(nameof(ValidRibbon));
                    OnPropertyChanged(nameof(ValidSupply));
                }

                // If no error bit was found this time but error text remains from an earlier read,
                // the text is cleared and a recompute is forced, so the old error disappears.
                if (!showSubstrateOutError && _userErrorBody != null)
                {
                    _userErrorSeverity = null;
                    _userErrorTitle = null;
                    _userErrorBody = null;
                    _userErrorRemedy = null;
                    showSubstrateOutError = true;
                }

                // The part name is set on every read. A different Y number marks the supply as
                // changed and forces a recompute.
                SupplyName = bidiResponses.GetPartNumberString();
                if (bidiResponses.PartYNumber != _substrateYNumber)
                {
                    _substrateYNumber = bidiResponses.PartYNumber;
                    supplyChanged = true;
                    showSubstrateOutError = true;
                }

                // Same colour rule as the other paths: the cloned part's distinct colours go top
                // and bottom, and without a part the label colour fills both.
                var part = Common.GetPartsDb().GetLabelPartByYNumber(_substrateYNumber.ToString(), true)?.Clone();
                if (part != null)
                {
                    part.DefaultYNumber = _substrateYNumber.ToString();
                    var colors = part.GetSupplyColorsByPart().Distinct().ToList();
                    if(colors.Count > 0)
                    {
                        SupplyColorTop = colors[0].ToMauiColor();
                    }

                    SupplyColorBottom = colors.Count > 1 ? colors[1].ToMauiColor() : SupplyColorTop;
                }
                else
                {
                    SupplyColorTop = SupplyColorBottom = bidiResponses.LabelColor.ToMauiColor();
                }

                if (_substrateWidth != bidiResponses.LabelWidth)
                {
                    supplyDimensionsChanged = true;
                    _substrateWidth = bidiResponses.LabelWidth;
                }
                if (_substrateHeight != bidiResponses.LabelHeight)
                {
                    supplyDimensionsChanged = true;
                    _substrateHeight = bidiResponses.LabelHeight;
                }

                // Applied on every read, through the setter's floor of 2.
                SupplyRemainingPercentage = bidiResponses.SupplyRemainingPercentage;
                // Versions come from the service's own properties, not from the record. Each
                // setter runs only when its value differs.
                if (FirmwareVersion != _piclBmpService.FirmwareVersionNumber)
                {
                    FirmwareVersion = _piclBmpService.FirmwareVersionNumber;
                }
                if (WiFiVersion != _piclBmpService.WiFiVersionNumber)
                {
                    WiFiVersion = _piclBmpService.WiFiVersionNumber;
                }
                if (BluetoothVersion != _piclBmpService.BluetoothVersionNumber)
                {
                    BluetoothVersion = _piclBmpService.BluetoothVersionNumber;
                }
                if (YBFileVersion != _piclBmpService.YBFileVersionNumber)
                {
                    YBFileVersion = _piclBmpService.YBFileVersionNumber;
                }
                // Uses the part already looked up for the continuous flag, and divides by 1000.0
                // like the PICL branch.
                if (supplyDimensionsChanged)
                {
                    SupplyDimensions = BuildSupplyDimensionString(_substrateWidth / 1000.0, _substrateHeight / 1000.0, part?.IsContinuous ?? false);
                }
                if (showSubstrateOutError)
                {
                    UpdatePrinterStatusDetails();
                }
            });

            // Raised after the main-thread work, with the new Y number as a string.
            if (supplyChanged)
            {
                LoadedSupplyChanged?.Invoke(this, _substrateYNumber.ToString());
            }
        }
    }

    /// <summary>
    /// Handles PrintQueueChanged and is also called at load. The service is read on the calling
    /// thread, and the results are applied on the main thread.
    /// </summary>
    private async void UpdatePrintJobQueue(object sender, EventArgs e)
    {
        var printQueueEntries = _piclBmpService.GetLatestPrintQueue();

        await DeviceHelper.RunOnMainThreadAsync(() =>
        {
            if (printQueueEntries != null)
            {
                // Counts every entry not yet PrintComplete. A null queue counts as 0 and is stored
                // as null.
                JobsInQueue = printQueueEntries.Where(x => x.JobStatus != PrintQueueEntry.PrintJobStatus.PrintComplete).Count();
            }
            else
            {
                JobsInQueue = 0;
            }

            PrintQueueEntries = printQueueEntries;
        });
    }

    /// <summary>
    /// Formats the width, then appends either the localized continuous label or a positive height.
    /// Example: width 2.0, height 1.0 and not continuous give the width string, " x ", then the
    /// height string.
    /// </summary>
    private static string BuildSupplyDimensionString(double substrateWidth, double? substrateHeight, bool isContinuous)
    {
        // A null width string becomes empty, so the result is never null.
        var suppyDimensions = substrateWidth.InchesToUnitOfMeasurementString() ?? "";

        // The continuous label takes precedence over a height, and a height of zero or less is
        // left out.
        if (isContinuous)
        {
            suppyDimensions += " x " + "PartFamily_Continuous".Localize();
        }
        else if (substrateHeight.HasValue && substrateHeight.Value > 0)
        {
            suppyDimensions += " x " + substrateHeight.Value.InchesToUnitOfMeasurementString();
        }

        return suppyDimensions;
    }

    /// <summary>
    /// Called when any user-error field is set. The BMP branch stores localized severities such as
    /// the localized "Error", so the localized case is needed for those to become Error.
    /// </summary>
    private static PrinterStatusDetailsModel.PrinterStatus UserErrorSeverityToPrinterStatus(string userErrorSeverity)
    {
        // Only an exact "Error", or its localized text, becomes an Error status. Every other
        // value, including null, becomes Warning.
        return userErrorSeverity switch
        {
            "Error" => PrinterStatusDetailsModel.PrinterStatus.Error,
            var severity when severity == "Error".Localize() => PrinterStatusDetailsModel.PrinterStatus.Error,
            "Warning" => PrinterStatusDetailsModel.PrinterStatus.Warning,
            "Question" => PrinterStatusDetailsModel.PrinterStatus.Warning,
            "Info" => PrinterStatusDetailsModel.PrinterStatus.Warning,
            _ => PrinterStatusDetailsModel.PrinterStatus.Warning
        };
    }

    /// <summary>
    /// Stores the model through PrinterStatusDetails, then decides on the main thread whether to
    /// show it. Warning and Error messages get a snackbar, or a popup for Error in ELM Lite. Other
    /// statuses get one only when ShowSnackbarMessages is on and the caller passes false for
    /// onlyShowSnackbarOnWarningOrError.
    /// </summary>
    private async Task UpdatePrinterStatusDetailsOnUiThread(PrinterStatusDetailsModel printerStatusDetailsModel, bool onlyShowSnackbarOnWarningOrError = true)
    {
        // When == reports the new model equal to the current one, nothing is stored, notified or
        // shown.
        if (PrinterStatusDetails == printerStatusDetailsModel)
        {
            return;
        }

        // Compared before the model is replaced. A new snackbar needs a different Message; a new
        // title with the same Message shows nothing.
        var messageChanged = PrinterStatusDetails?.Message != printerStatusDetailsModel.Message;
        // Assigned on the calling thread, which may be a background thread, before the main-thread
        // block runs.
        PrinterStatusDetails = printerStatusDetailsModel;

        await DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            try
            {
                if ((ShowSnackbarMessages && !onlyShowSnackbarOnWarningOrError) || printerStatusDetailsModel.CurrentStatus is PrinterStatusDetailsModel.PrinterStatus.Warning or PrinterStatusDetailsModel.PrinterStatus.Error)
                {
                    if (messageChanged)
                    {
                        // An Error in ELM Lite opens a modal popup instead of a snackbar, and no
                        // second popup opens while one is already showing.
                        if (Common.IsELMLite && printerStatusDetailsModel.CurrentStatus is PrinterStatusDetailsModel.PrinterStatus.Error)
                        {
                            if (_isShowingPopupMessage)
                            {
                                return;
                            }

                            _isShowingPopupMessage = true;
                            await Common.CustomNavigation.OpenPopupMessage(printerStatusDetailsModel.MessageTitle, printerStatusDetailsModel.Message, "OK".Localize(), null);
                            _isShowingPopupMessage = false;
                        }
                        else
                        {
                            // The "More" action opens the status details page for this view model
                            // and logs an analytics event. The last argument is 0 while printing
                            // and 4 otherwise.
                            await Common.CustomNavigation.ShowSnackbarMessage(printerStatusDetailsModel.MessageTitle, "Snackbar_More".Localize(), async () =>
                            {
                                try
                                {
                                    await Common.CustomNavigation.PushAsync(new Pages.PrinterStatusDetailsPage(this));
                                    BelneNor.Helpers.AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Printer_Error", "Printer error snackbar tapped", "PrintError: " + printerStatusDetailsModel.MessageTitle));
                                }
                                catch (Exception ex)
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error after executing more action on snackbar for printer status details.");
                                }
                            }, Common.IsPrinting ? 0 : 4);
                        }
                    }
                }
                else if (Common.IsPrinting)
                {
                    // A status that needs no message dismisses any snackbar left over, but only
                    // while a print is in progress.
                    await Common.CustomNavigation.DismissSnackbarMessage();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when updating printer status details on the UI thread.");
            }
        });
    }
}

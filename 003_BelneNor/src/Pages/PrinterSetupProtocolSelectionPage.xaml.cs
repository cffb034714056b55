using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using AsyncAwaitBestPractices.MVVM;

using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;

using PE.PrinterServices;
using static BelneNor.Common;
using BelneNor.PlatformDependencies;
using CymeNia.Logging;

namespace BelneNor.Pages
{
    /// <summary>
    /// The page responsible for allowing the user to select the protocol they wish to use to connect their printer to the device.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSetupProtocolSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Taken from app settings once, at construction. It drives the visibility of the "Not now"
        /// option, which therefore does not react if the setting changes while the page is open.
        /// </summary>
        private bool _isFirstTimePrinterSetup;
        private readonly string _printerDriverName;
        private readonly Func<Task> _abortSetupDelegate;
        private readonly Func<Task> _printerAddedDelegate; //the page to go to once the printer is connected.

        private ICommand _navBackCommand;
        private ICommand _protocolTappedCommand;
        private ICommand _notNowTappedCommand;

        #region Properties

        public ICommand NavBackCommand
        {
            // Each command is created on first access and then reused. Exceptions are logged by
            // the error handler rather than rethrown, so a failed navigation leaves the page in
            // place.
            get => _navBackCommand ?? (_navBackCommand = new AsyncCommand(
                async () => await CustomNavigation.PopAsync(),
                onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to navigate back from the printer setup protocol selection page.")));
            
        }

        public ICommand ProtocolTappedCommand
        {
            get => _protocolTappedCommand ?? (_protocolTappedCommand = new AsyncCommand<DeviceConnectionType>(
                OnProtocolSelected,
                onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to make protocol selection.")));
        }
        
        public ICommand NotNowTappedCommand
        {
            get => _notNowTappedCommand ?? (_notNowTappedCommand = new AsyncCommand(
                OnNotNowTapped,
                onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to cancel printer setup.")));
        }

        public bool IsFirstTimePrinterSetup
        {
            get => _isFirstTimePrinterSetup;
            set
            {
                if (_isFirstTimePrinterSetup != value)
                {
                    _isFirstTimePrinterSetup = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public Color PrintersViewColor
        {
            get
            {
                // The colour is read from application resources on every get. It raises no change
                // notification, so the page background is bound once from the current IsELMLite
                // value.
                if (!IsELMLite)
                    return (Color)Application.Current.Resources["PrintersViewColor"];
                
                return (Color)Application.Current.Resources["ELMLiteEditorBackgroundColor"];
            }
        }

        private PrinterInformation PrinterInformation { get; }

        #endregion
        
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="printerDriverName">Name of the printer driver.</param>
        /// <param name="abortSetupDelegate">Delegate to be used for aborting printer setup from the protocol selection page</param>
        /// <param name="printerAddedDelegate">Printer added delegate.</param>
        public PrinterSetupProtocolSelectionPage(string printerDriverName, Func<Task> abortSetupDelegate, Func<Task> printerAddedDelegate, PrinterInformation printerInformation = null)
        {
            //Initialize
            _isFirstTimePrinterSetup = !AppSettings.IsFirstTimePrinterSetupComplete;
            _printerDriverName = printerDriverName;
            _printerAddedDelegate = printerAddedDelegate;
            _abortSetupDelegate = abortSetupDelegate;
            PrinterInformation = printerInformation;

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            //Set the binding context
            BindingContext = this;
        }

        private async Task OnProtocolSelected(DeviceConnectionType protocol)
        {
            // Starts true so a Wi-Fi choice on a connected network, or on a non-Android platform,
            // goes straight on to discovery; only a failed check below turns it false.
            var mayProceedToNextSetupPage = true;
            switch (protocol)
            {
                case DeviceConnectionType.Bluetooth:
                    //Connect BLE Printer
                    if (PrinterInformation != null)
                    {
                        // With known printer details the BLE printer is connected directly, and
                        // the access checks and discovery pages below are all skipped.
                        await PrinterConnectionHelper.ConnectBLEPrinter(PrinterInformation, _printerAddedDelegate);
                        return;
                    }
                    
                    //Navigating to the pair pending page if using a BLE printer.
                    if (_printerDriverName != string.Empty)
                    {
                        //Need to try to find the printer if the printer is a BLE printer
                        var printerSelected = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(_printerDriverName));
                        
                        if (printerSelected != null && !printerSelected.PrinterData.IsBluetooth)
                        {
                            //Requires android location access for Bluetooth access.
                            if (!await VerifyAndPromptForBluetoothAccess(true, true))
                                return;
                    
                            //Stop scans and start over before moving on
                            //The scanner may have been active but re-addressing other pages could cause problems for subsequent
                            //scans and attempts to connect by leaving a scan server in a bad state.
                            BlePrinterDiscoveryHelper.RestartBleScanner();
                    
                            //New pending page
                            var pairPendingPage = new PrinterSetupBlePrinterDiscoveryPage(_printerDriverName, OnBLEPrinterDiscoveryClose, null, _printerAddedDelegate);
                            
                            await CustomNavigation.PushAsync(pairPendingPage);
                            return;
                        }
                    }
                    
                    // Reached when the driver name is empty, matches no printer data entry, or the
                    // matched entry skips the pair-pending branch. Declining Bluetooth access here
                    // keeps the user on this page.
                    mayProceedToNextSetupPage = await VerifyAndPromptForBluetoothAccess(true, true);
                    break;
                case DeviceConnectionType.Wifi:
                    //Checking connection and not allowing if a user is disconnected.
                    ProxyLogger.Instance.Info(typeof(PrinterSetupProtocolSelectionPage), "Entering Wi-Fi protocol selected.");
                    // Only full internet access counts. Local-only, constrained or unknown access
                    // is treated as disconnected and the user stays on this page.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await DisplayAlert("WifiNotConnected".Localize(), "WifiInstructions".Localize(), "OK".Localize());
                        // The Wi-Fi settings screen is opened only on Android 10 and later.
                        // Elsewhere the user sees just the alert and must change settings
                        // themselves.
                        if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 10)
                        {
                            GetInstance<IExternalApplicationUtil>().LaunchWifiSettings();
                        }
                        ProxyLogger.Instance.Info(typeof(PrinterSetupProtocolSelectionPage), "Exiting Wi-Fi protocol selected without internet.");
                        return;
                    }
                
                    // The location check runs only on Android, so other platforms always proceed
                    // once network access passes.
                    if (DeviceInfo.Platform == DevicePlatform.Android && !WifiPrinterServices.IsLocationServiceEnabled())
                    {
                        //Have to enable location services to locate Wi-Fi enabled printers
                        mayProceedToNextSetupPage = await WifiPrinterServices.VerifyLocationServicesOn();
                    }

                    break;
            }

            ProxyLogger.Instance.Info(typeof(PrinterSetupProtocolSelectionPage), "mayProceedToNextSetupPage: " + mayProceedToNextSetupPage);
            if (mayProceedToNextSetupPage)
            {
                ProxyLogger.Instance.Info(typeof(PrinterSetupProtocolSelectionPage), "Attempting to proceed to PrinterSetupPrinterDiscoveryPage");
                // The chosen protocol is passed on so the discovery page searches over the same
                // transport the user tapped.
                var nextPage = new PrinterSetupPrinterDiscoveryPage(_printerDriverName, protocol, _printerAddedDelegate);
                await CustomNavigation.PushAsync(nextPage, null);
            }
        }

        private async Task OnBLEPrinterDiscoveryClose()
        {
            if (!AppSettings.IsFirstTimePrinterSetupComplete)
            {
                // The alert is shown on the root page of the stack rather than this page, which
                // may no longer be the visible page once discovery has closed.
                bool answer = await CustomNavigation.NavigationStack.First().DisplayAlert(
                    "PrinterSetupPage_UseWithoutPrinterTitle".Localize(),
                    "PrinterSetupPage_UseWithoutPrinterText".Localize(),
                    "OK".Localize(),
                    "CANCEL".Localize());

                // Only OK marks first-time setup complete; Cancel leaves the flag unset, so this
                // prompt appears again the next time discovery closes. No navigation happens here
                // in either case.
                if (answer)
                {
                    AppSettings.IsFirstTimePrinterSetupComplete = true;
                }
            }
            else
            {
                // After first-time setup, closing discovery simply returns here so the user can
                // choose another protocol.
                await CustomNavigation.PopAsync(); //Back to protocol selection page
            }
        }

        private Task OnNotNowTapped()
        {
            // The caller decides what aborting setup means; this page performs no navigation of
            // its own here.
            return _abortSetupDelegate();
        }
    }
}

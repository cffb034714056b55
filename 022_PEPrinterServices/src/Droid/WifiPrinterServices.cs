/*
 * Wi-Fi side of printer discovery on Android. StartPrinterDiscovery takes a multicast lock and
 * browses DNS-SD for the printer service type. Each found service is resolved through its own
 * resolve listener. Resolved names are matched by prefix to build WifiPrinterInformation, which is
 * raised through PrinterDiscovered. The instance is also a BroadcastReceiver: OnResume registers
 * it for Wi-Fi state broadcasts, and OnPause/OnDestroy unregister it and stop discovery, which
 * releases the lock. Location checks go through an activity func set by the caller and a
 * TaskCompletionSource that OnLocationServicesRequestResult completes.
 */
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.Net.Nsd;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using CymeNia.Common.Framework.ExtensionMethods;
using CymeNia.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Application = Android.App.Application;

namespace PE.PrinterServices.Droid
{
    public class WifiPrinterServices : BroadcastReceiver, IWifiPrinterServices, IActivityLifetimeEventHandler
    {
        /// <summary>
        /// Browsed with DnsSd; a found service is resolved only if its reported ServiceType
        /// contains this string.
        /// </summary>
        private const string _printerDiscoveryServiceType = "_pdl-datastream._tcp.";
        /// <summary>
        /// IsSyranexPrinter treats a scanned network whose BSSID starts with this prefix as a
        /// match.
        /// </summary>
        private const string _syranexMacAddressPrefix = @"88:8";
        /// <summary>
        /// Used three ways: as a service-name prefix, as the stored driver name for that branch,
        /// and as a substring searched in upper-cased network names.
        /// </summary>
        private const string _bmp61NameKey = @"BMP61";

        private readonly Context _context;

        /// <summary>
        /// Non-null while a browse session is owned, and it doubles as the guard against a second
        /// start. Only the DiscoveryStopped handler sets it back to null.
        /// </summary>
        private NetworkServiceDiscoveryListener _networkServiceDiscoveryListener;
        /// <summary>
        /// Non-reference-counted, so the single Release in StopPrinterDiscovery frees it however
        /// often Acquire ran.
        /// </summary>
        private WifiManager.MulticastLock _multicastLock;
        /// <summary>
        /// Replaced on each VerifyLocationServicesOn call; OnLocationServicesRequestResult
        /// completes only the latest one.
        /// </summary>
        private TaskCompletionSource<bool> _tcsVerifyLocationServices;

        /// <summary>
        /// Completes the given TaskCompletionSource with the SSID from the first capabilities
        /// change it sees.
        /// </summary>
        private class NetworkCallback : ConnectivityManager.NetworkCallback
        {
            private readonly TaskCompletionSource<string> _tcs;

            /// <summary>
            /// The flags go to the base constructor as an int. IncludeLocationInfo asks Android to
            /// leave location-sensitive fields such as the SSID in the delivered WifiInfo.
            /// </summary>
            public NetworkCallback(TaskCompletionSource<string> tcs, NetworkCallbackFlags flags) : base((int)flags)
            {
                _tcs = tcs;
            }

            public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
            {
                try
                {
                    base.OnCapabilitiesChanged(network, networkCapabilities);
                    // TransportInfo is a WifiInfo only for Wi-Fi transports; for anything else a
                    // null SSID is set.
                    var wifiInfo = networkCapabilities.TransportInfo as WifiInfo;
                    // A second callback would make SetResult throw on the already-completed task;
                    // the empty catch absorbs that.
                    _tcs.SetResult(wifiInfo?.SSID);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public WifiPrinterServices(Context context)
        {
            _context = context;
        }

        public event EventHandler WifiStateChanged;
        public event EventHandler<PrinterInformation> PrinterDiscovered;
        public event EventHandler<Func<string, bool, PrinterInformation>> UnknownPrinterDiscovered;
        
        /// <summary>
        /// False also when the Wi-Fi system service can't be obtained.
        /// </summary>
        public bool IsWifiEnabled => WifiManagerInstance?.IsWifiEnabled ?? false;

        /// <summary>
        /// Returns the SSID as Android reports it, or an empty string when none is usable. On
        /// Android 12 and later it blocks the calling thread for up to 500 ms.
        /// </summary>
        public string CurrentNetworkName
        {
            get
            {
                // Requires both the enabled flag and the Enabled state, so Enabling or Disabling
                // also give an empty string.
                if (!IsWifiEnabled || WifiManagerInstance.WifiState != WifiState.Enabled)
                    return string.Empty;
                else
                {
                    var version = global::Android.OS.Build.VERSION.SdkInt;

                    if (version < global::Android.OS.BuildVersionCodes.S)
                    {
                        // "<unknown ..." is what Android reports when the SSID is withheld; it is
                        // mapped to empty along with null and "0x".
                        if (WifiManagerInstance.ConnectionInfo?.SSID == null || WifiManagerInstance.ConnectionInfo.SSID.StartsWith("<unknown") || WifiManagerInstance.ConnectionInfo.SSID.Equals("0x", StringComparison.OrdinalIgnoreCase))
                            return string.Empty;
                        else
                            return WifiManagerInstance.ConnectionInfo.SSID;
                    }
                    else
                    {
                        // Completed by NetworkCallback.OnCapabilitiesChanged.
                        var tcs = new TaskCompletionSource<string>();

                        var networkRequest = new NetworkRequest.Builder()
                            ?.AddTransportType(TransportType.Wifi)
                            ?.Build();

                        if (networkRequest == null)
                            return string.Empty;

                        var connManager = _context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;

                        if (connManager == null)
                            return string.Empty;

                        var flags = NetworkCallbackFlags.IncludeLocationInfo;

                        var networkCallback = new NetworkCallback(tcs, flags);

                        // Registers the callback; the system calls it with the matching Wi-Fi
                        // network's capabilities.
                        connManager.RequestNetwork(networkRequest, networkCallback);

                        // The bool result of Wait is ignored; completion is checked again below
                        // through IsCompleted.
                        tcs.Task.Wait(500);

                        // Unregistered whether or not the callback fired, so a late callback
                        // cannot arrive after this getter returns.
                        connManager.UnregisterNetworkCallback(networkCallback);

                        // A timeout leaves ssid null, which becomes an empty string below.
                        var ssid = tcs.Task.IsCompleted ? tcs.Task.Result : null;

                        if (ssid == null || ssid.StartsWith("<unknown") || ssid.Equals("0x", StringComparison.OrdinalIgnoreCase))
                            return string.Empty;

                        return ssid;
                    }
                }
            }
        }

        /// <summary>
        /// Supplied by activity code. VerifyLocationServicesOn calls it but does not await the Task
        /// it returns.
        /// </summary>
        public Func<Task> HandleLocationServicesInActivityFunc { get; set; }

        /// <summary>
        /// Fetched lazily; if the service lookup yields null, it is tried again on the next access.
        /// </summary>
        private WifiManager WifiManagerInstance
        {
            get
            {
                if (_wifiManager == null)
                    _wifiManager = _context.GetSystemService(Context.WifiService) as WifiManager;

                return _wifiManager;
            }
        }

        private WifiManager _wifiManager;

        /// <summary>
        /// Lazily fetched, like WifiManagerInstance.
        /// </summary>
        private NsdManager NsdManager
        {
            get
            {
                if (_nsdManager == null)
                    _nsdManager = _context.GetSystemService(Context.NsdService) as NsdManager;

                return _nsdManager;
            }
        }

        private NsdManager _nsdManager;

        /// <summary>
        /// Repeated calls while a listener exists only log. A new session can start once the
        /// device's stop callback has nulled the listener.
        /// </summary>
        public void StartPrinterDiscovery()
        {
            if (_networkServiceDiscoveryListener != null)
            {
                ProxyLogger.Instance.Debug(this.GetType(),
                    "Printer discovery is already running, no action will be taken.");
            }
            else
            {
                // Multicast reception is needed for DNS-SD replies to reach the app during the
                // browse.
                _multicastLock = WifiManagerInstance.CreateMulticastLock("multicastLock");
                _multicastLock.SetReferenceCounted(false);
                _multicastLock.Acquire();

                _networkServiceDiscoveryListener = new NetworkServiceDiscoveryListener();
                // Runs when the device confirms the stop, not when StopPrinterDiscovery is called.
                // Only then does the field go back to null.
                _networkServiceDiscoveryListener.DiscoveryStoppedEvent += (o, e) =>
                {
                    ProxyLogger.Instance.Debug(this.GetType(),
                        "Discovery stopped event received from the device. Cleaning up the network service discovery listener.");
                    _networkServiceDiscoveryListener.Dispose();
                    _networkServiceDiscoveryListener = null;
                };
                _networkServiceDiscoveryListener.ServiceFoundEvent += (o, serviceInfo) =>
                {
                    ProxyLogger.Instance.Debug(this.GetType(),
                        "Service discovered with service name: " + serviceInfo.ServiceName);
                    if (serviceInfo.ServiceType.Contains(_printerDiscoveryServiceType))
                    {
                        // A new resolve listener per found service; both handlers below capture it
                        // so they can dispose it or reuse it for a retry.
                        NetworkServiceDiscoveryResolveListener resolveListener =
                            new NetworkServiceDiscoveryResolveListener();
                        resolveListener.ServiceResolvedEvent += (s, serviceResolvedInfo) =>
                        {
                            // Prefixes are tried in order, ignoring case, and the first match
                            // wins. The PICL models get a TCP context on 9102 and IsPiclEnabled
                            // true. The BMP-protocol models get 9101 and IsBmpProtocol true. In
                            // every branch Port still stores the port the service advertised.
                            // Example: "i7500-4F" skips the i5300 test and becomes driver "i7500"
                            // with context port 9102.
                            if (serviceResolvedInfo.ServiceName.StartsWith("i5300", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Host.HostAddress is preferred and HostName is the fallback; the
                                // same value goes to both the context and IpAddress.
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9102);

                                PrinterDiscovered?.Invoke(this,
                                        new WifiPrinterInformation
                                        {
                                            Id = Guid.NewGuid(),
                                            Name = serviceResolvedInfo.ServiceName,
                                            InitialPrinterName = serviceResolvedInfo.ServiceName,
                                            IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                            Port = serviceResolvedInfo.Port,
                                            DriverName = "i5300",
                                            PiclConnectionContext = connectionContext,
                                            IsPiclEnabled = true,
                                        });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith("i7500", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9102);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = "i7500",
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = true,
                                    });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith("M611", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9102);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = "M611",
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = true,
                                    });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith(_bmp61NameKey, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // BMP61 is reported with PICL off and the BMP protocol on.
                                TcpConnectionContext connectionContext;

                                connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9101);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = _bmp61NameKey,
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = false,
                                        IsBmpProtocol = true
                                    });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith("BMP51", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The match needs only the "BMP51" prefix, but the driver name is
                                // stored as "BMP51(53)".
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9101);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = "BMP51(53)",
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = false,
                                        IsBmpProtocol = true
                                    });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith("M710", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9101);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = "M710",
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = false,
                                        IsBmpProtocol = true
                                    });
                            }
                            else if (serviceResolvedInfo.ServiceName.StartsWith("S3700", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var connectionContext =
                                    new TcpConnectionContext(serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName, 9102);

                                PrinterDiscovered?.Invoke(this,
                                    new WifiPrinterInformation
                                    {
                                        Id = Guid.NewGuid(),
                                        Name = serviceResolvedInfo.ServiceName,
                                        InitialPrinterName = serviceResolvedInfo.ServiceName,
                                        IpAddress = serviceResolvedInfo.Host.HostAddress ?? serviceResolvedInfo.Host.HostName,
                                        Port = serviceResolvedInfo.Port,
                                        DriverName = "S3700",
                                        PiclConnectionContext = connectionContext,
                                        IsPiclEnabled = true,
                                    });
                            }
                            else
                            {
                                // Unmatched names are logged and the handler returns early, which
                                // skips the disposal below.
                                ProxyLogger.Instance.Info(this.GetType(),
                                    "Wifi discovery ignoring [" + serviceResolvedInfo.ServiceName + "]");
                                return;
                            }

                            // Reached only after one of the branches above has raised
                            // PrinterDiscovered.
                            resolveListener.Dispose();
                            resolveListener = null;
                        };
                        resolveListener.ServiceResolveFailedEvent += (s, errorCode) =>
                        {
                            // Internal, MaxLimit and any code not listed keep this true and close
                            // the listener; only AlreadyActive keeps it open.
                            bool closeResolveListener = true;

                            switch (errorCode)
                            {
                                case NsdFailure.Internal:
                                case NsdFailure.MaxLimit:
                                    break;
                                case NsdFailure.AlreadyActive: //retry
                                    closeResolveListener = false;
                                    // Retries at once with the same service info and listener, so
                                    // the captured listener stays in use.
                                    NsdManager.ResolveService(serviceInfo,resolveListener);
                                    break;
                            }

                            if (closeResolveListener)
                            {
                                resolveListener.Dispose();
                                resolveListener = null;
                            }
                        };

                        // Starts the first resolve attempt; the handlers above take over from
                        // here.
                        NsdManager.ResolveService(serviceInfo, resolveListener);
                    }
                };

                ProxyLogger.Instance.Debug(this.GetType(), "Calling NsdManager.DiscoverServices");
                // OnDiscoveryStarted on the listener sets IsDiscoveryRunning once the platform
                // accepts this request.
                NsdManager.DiscoverServices(_printerDiscoveryServiceType, NsdProtocol.DnsSd,
                    _networkServiceDiscoveryListener);
            }
        }

        /// <summary>
        /// StopServiceDiscovery is only called while the listener reports running, and any
        /// exception from it is swallowed. The listener field is cleared later by its stop handler,
        /// not here.
        /// </summary>
        public void StopPrinterDiscovery()
        {
            if (_networkServiceDiscoveryListener != null && _networkServiceDiscoveryListener.IsDiscoveryRunning)
            {
                ProxyLogger.Instance.Info(this.GetType(), "Calling NsdManager.StopServiceDiscovery");
                try
                {
                    NsdManager.StopServiceDiscovery(_networkServiceDiscoveryListener);
                }
                catch (System.Exception e)
                {
                }
            }
            else
            {
                ProxyLogger.Instance.Info(this.GetType(),
                        "Printer discovery is already stopped, no action will be taken.");
            }

            // Released outside the discovery check, so the lock is freed even when the browse
            // never started.
            if (_multicastLock != null)
            {
                _multicastLock.Release();
                _multicastLock = null;
            }
        }

        /// <summary>
        /// Enabling, and Unknown (the fallback in OnReceive), are filtered out as well.
        /// </summary>
        protected virtual void OnWifiStateChanged(object sender, WifiState e)
        {
            //Unmanaged state and Disabling are superfluous intermediary states, see https://developer.android.com/reference/android/net/wifi/WifiManager#WIFI_STATE_DISABLING
            if (e == WifiState.Enabled || e == WifiState.Disabled)
                WifiStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when the scan result for this network has a BSSID with the Syranex prefix, or when
        /// the name contains "BMP61"; a network missing from the scan results gives false.
        /// </summary>
        public bool IsSyranexPrinter(string networkName)
        {
            var returnValue = false;

            // Searches the latest scan results held by WifiManager; a network not in them falls
            // through to false.
            var result = WifiManagerInstance.ScanResults.FirstOrDefault(n => NetworkNamesMatch(n.Ssid, networkName));

            if (result != null)
            {
                ProxyLogger.Instance.Debug(this.GetType(),
                    $"Checking network {networkName} with MAC address {result.Bssid} to see if it is prefixed with Syranex printer MAC {_syranexMacAddressPrefix}");
                if (result.Bssid.StartsWith(_syranexMacAddressPrefix))
                    returnValue = true;

                if (!returnValue)
                {
                    ProxyLogger.Instance.Debug(this.GetType(),
                        $"Checking network {networkName} to see if it contains BMP61");
                    // The name is upper-cased first, so "my-bmp61-net" matches.
                    returnValue = networkName.ToUpper().Contains(_bmp61NameKey);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Both names go through AsQuotedString before an ordinal, case-insensitive comparison.
        /// </summary>
        private static bool NetworkNamesMatch(string networkName1, string networkName2)
        {
            return string.Equals(networkName1.AsQuotedString(), networkName2.AsQuotedString(),
                StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Checks only the network location provider; an exception is logged and counts as
        /// disabled.
        /// </summary>
        public bool IsLocationServiceEnabled()
        {
            var result = false;

            var locationManager = (LocationManager)_context.GetSystemService(Context.LocationService);

            try
            {
                if (locationManager != null)
                    result = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
            }
            catch (System.Exception e)
            {
                ProxyLogger.Instance.Error(this.GetType(), e,
                    $"Error caught while checking if location services are enabled.");
            }

            return result;
        }

        /// <summary>
        /// Expected order: set HandleLocationServicesInActivityFunc, call this method, then have
        /// the activity report back through OnLocationServicesRequestResult. Until that report
        /// arrives, the returned task stays pending.
        /// </summary>
        public Task<bool> VerifyLocationServicesOn()
        {
            var retVal =
                Task.FromResult<bool>(false); //if HandleActivityFunc is null, we cannot request permissions so just return false;

            if (HandleLocationServicesInActivityFunc != null)
            {
                _tcsVerifyLocationServices = new TaskCompletionSource<bool>();

                HandleLocationServicesInActivityFunc();

                retVal = _tcsVerifyLocationServices.Task;
            }

            return retVal;
        }

        public void OnLocationServicesRequestResult(bool granted)
        {
            // TrySetResult means repeated reports are ignored; calling this before any verify
            // request does nothing.
            _tcsVerifyLocationServices?.TrySetResult(granted);
        }

        /// <summary>
        /// Registers on every resume, paired with the unregister in OnPause.
        /// </summary>
        public void OnResume()
        {
            var filter = new IntentFilter();
            filter.AddAction("android.net.wifi.WIFI_STATE_CHANGED");
            _context.RegisterReceiver(this, filter);
        }

        public void OnPause()
        {
            try
            {
                // Unregistering a receiver that isn't registered throws; that is ignored here and
                // in OnDestroy.
                _context.UnregisterReceiver(this);
            }
            catch
            {
                // ignored
            }

            StopPrinterDiscovery();
        }

        /// <summary>
        /// Does the same as OnPause; after a pause, the unregister throws and is ignored, and
        /// StopPrinterDiscovery only logs.
        /// </summary>
        public void OnDestroy()
        {
            try
            {
                _context.UnregisterReceiver(this);
            }
            catch
            {
                // ignored
            }

            StopPrinterDiscovery();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "android.net.wifi.WIFI_STATE_CHANGED")
            {
                // A missing "wifi_state" extra yields Unknown, which OnWifiStateChanged does not
                // forward.
                OnWifiStateChanged(this, (WifiState)intent.GetIntExtra("wifi_state", (int)WifiState.Unknown));
            }
        }
    }
}

/*
 * Manages printer connections for two paths: BLE printers run through BleMonitoringEngine, and
 * PICL/BMP printers run through one PiclBmpService created on first use. It also reads the part
 * and ribbon loaded in the printer and edits the saved printer list and selected printer in
 * AppSettings. The static constructor wires the engine callbacks and the service status event to
 * snackbars, analytics and this class's public events. Connecting, starting and stopping BLE
 * monitoring all share one SemaphoreSlim. Part reads go through LoadSupplyFromPrinterAndPartsDb,
 * which stores the last YNumber per printer in AppSettings and the last ribbon colour in memory;
 * the fallback getters read these when the printer isn't queried.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelneNor.ExtensionMethods;
using BelneNor.Pages;
using static CymeNia.Common.DI;
using CymeNia.LabelPartsDB;
using PE.MonitoringEngine;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using CymeNia.Logging;
using AsyncAwaitBestPractices;
using PE.Ble;
using PE.PrinterServices;
using Color = System.Drawing.Color;
using SharedCommonUtilities;
using Microsoft.Maui.Devices;
using System.Threading;
using BelneNor.PartialViews;
using BelneNor.ViewModels;

namespace BelneNor.Helpers
{
    /// <summary>
    /// Static helper whose state lives in static fields, so every caller shares one connection
    /// semaphore, one PiclBmpService, one ribbon-colour cache and one re-entry flag for
    /// ConnectBLEPrinter.
    /// </summary>
    public static class PrinterConnectionHelper
    {
        #region constructors
        /// <summary>
        /// Runs once, before the first use of any member, so the engine callbacks and the service
        /// subscription are in place before the first connect call.
        /// </summary>
        static PrinterConnectionHelper()
        {
            // The handler is assigned with =, not +=, so it replaces any handler set on the engine
            // before this class was first used.
            BleMonitoringEngine.MonitoringEngineStateChangedHandler = printerInformation =>
            {
                // The state is read back from the engine at the time of the callback, not passed
                // in; only the printer information arrives as the argument.
                var newState = BleMonitoringEngine.GetMonitoringEngineState();
                switch (newState)
                {
                    // Losing the printer to another owner, when connecting or later, calls
                    // ForgetPrinter with the reported printer; its task is not awaited.
                    case MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse:
                        ForgetPrinter(printerInformation);
                        break;
                    case MonitoringEngineState.MonitoringStoppedLostOwnership:
                        ForgetPrinter(printerInformation);
                        break;
                    case MonitoringEngineState.Connecting:
                        // In ELMLite mode the Connecting count is not advanced and no snackbar is
                        // shown.
                        if (!Common.IsELMLite)
                        {
                            // Counts consecutive Connecting states so the cannot-connect snackbar
                            // is shown only on the first one; Connected resets the count.
                            if (++_prepareToConnectAgainCount == 1)
                            {
                                Common.CustomNavigation.ShowSnackbarMessage("PrinterStatus_CannotConnect".Localize());
                            }
                        }
                        break;
                    case MonitoringEngineState.Connected:
                        // Resetting here means the next run of Connecting states shows the
                        // cannot-connect snackbar again once.
                        _prepareToConnectAgainCount = 0;
                        // Last() needs at least one page on the navigation stack; the connected
                        // snackbar is skipped on the discovery, protocol-selection and printers
                        // pages.
                        var page = Common.CustomNavigation.NavigationStack.Last();
                        if (!Common.IsELMLite && !(page is PrinterSetupBlePrinterDiscoveryPage) &&
                            !(page is PrinterSetupProtocolSelectionPage) &&
                            !(page is PrintersPage)
                        )
                        {
                            Common.CustomNavigation.ShowSnackbarMessage("PrinterStatus_PrinterConnected".Localize());
                        }
                        break;
                    case MonitoringEngineState.Looking:
                        break;
                }

                // Raised for every engine state, Looking included, after the switch has handled
                // snackbars and forgetting; the sender is null because the helper is static.
                BlePrinterConnectionStatusChangedEvent?.Invoke(null, newState);
            };

            // Also assigned with =, so this helper is the only shown receiver of PICL state
            // changes; it filters the changes and forwards them through
            // BlePrinterPiclStateChangedEvent.
            BleMonitoringEngine.MonitoringEngineBlePiclStateChangedHandler = printerInformation =>
            {
                var blePiclState = BleMonitoringEngine.GetBlePiclState();
                // With no PICL state there is nothing to log or forward, so the event is not
                // raised.
                if (blePiclState is null)
                    return;
                {

                    // The filter applies only when both the selected printer and the reporting
                    // printer are BLE; in any other mix of types the state is passed on
                    // unfiltered.
                    if (AppSettings.SelectedPrinterInformation is BleGenericPrinterInformation selectedBleInfo)
                    {
                        if (printerInformation is BleGenericPrinterInformation discoveredBleInfo)
                        {
                            // blePiclState events are from printers different from the one we are connected to - return.
                            if (selectedBleInfo.ConnectionToken != discoveredBleInfo.ConnectionToken)
                                return;
                        }
                    }

                    {
                        // The analytics event is logged only for a knockoff count above zero; a
                        // missing or null value counts as 0 and logs nothing.
                        if (blePiclState.TryGetValue(BlePiclState.PropertyKey.KnockoffCount, out BlePiclState.IntegerPiclValue knockoffCount) &&
                            (knockoffCount?.Value ?? 0) > 0)
                        {
                            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Diagnostics", "Knockoff Count",
                                null, knockoffCount.Value));
                        }
                    }

                    // Subscribers get the reporting printer and the full PICL state, not just the
                    // changed key.
                    BlePrinterPiclStateChangedEvent?.Invoke(null, new BlePrinterPiclStateChangedEventArgs(printerInformation, blePiclState));
                }
            };

            // Reading PiclBmpServiceInstance here creates the service during type initialisation,
            // so later reads of the property return this same subscribed instance.
            PiclBmpServiceInstance.ServiceStatusChanged += (sender, args) =>
            {
                switch (PiclBmpServiceInstance.ServiceState)
                {
                    // A Connected status shows the connected snackbar unless the user is on a
                    // setup or printers page, which have their own connection UI.
                    case SessionState.Connected:
                        var page = Common.CustomNavigation.NavigationStack.Last();
                        if (!(page is PrinterSetupPrinterDiscoveryPage) &&
                            !(page is PrinterSetupProtocolSelectionPage) &&
                            !(page is PrinterSetupPage) &&
                            !(page is PrintersPage)
                        )
                        {
                            Common.CustomNavigation.ShowSnackbarMessage("PrinterStatus_PrinterConnected".Localize());
                        }

                        // The flag limits the analytics upload to one per connected session, e.g.
                        // two Connected notices in a row upload once, and Disconnected in between
                        // allows a second upload.
                        if (!_uploadAnalyticsCalled)
                        {
                            _uploadAnalyticsCalled = true;
                            // Runs for the currently selected printer, not for a printer carried
                            // by the event arguments.
                            UploadAnalyticsFile(AppSettings.SelectedPrinterInformation);
                        }
                        break;
                    case SessionState.Disconnected:
                        // Any Disconnected status shows the cannot-connect snackbar, whatever page
                        // is open.
                        Common.CustomNavigation.ShowSnackbarMessage("PrinterStatus_CannotConnect".Localize());
                        _uploadAnalyticsCalled = false;
                        break;
                    default:
                        // Every other service state also resets the flag, so the next Connected
                        // status triggers an upload again.
                        _uploadAnalyticsCalled = false;
                        break;
                }
            };
        }
        #endregion

        #region events
        /// <summary>
        /// Raised from the engine's PICL callback with a null sender, only for states that pass the
        /// connection-token filter.
        /// </summary>
        public static event EventHandler<BlePrinterPiclStateChangedEventArgs> BlePrinterPiclStateChangedEvent;

        /// <summary>
        /// Raised from ConnectToPrinterImplementation after any successful connect, BLE or
        /// PICL/BMP.
        /// </summary>
        public static event EventHandler ConnectedToPrinterEvent;

        /// <summary>
        /// Carries the raw engine state after the static handler has shown any snackbar or started
        /// forgetting the printer.
        /// </summary>
        public static event EventHandler<MonitoringEngineState> BlePrinterConnectionStatusChangedEvent;

        /// <summary>
        /// Raised at the end of ForgetPrinter, after the printer list, selection and monitoring
        /// have been updated.
        /// </summary>
        public static event EventHandler<PrinterInformation> PrinterForgottenEvent;

        #endregion

        #region private fields
        /// <summary>
        /// Backing field for PiclBmpServiceInstance; it is assigned only in that property's getter.
        /// </summary>
        static PiclBmpService _piclBmpService;
        #endregion

        #region public properties
        /// <summary>
        /// Created on the first read of this property. Because the static constructor reads it,
        /// that first read happens during type initialisation.
        /// </summary>
        public static PiclBmpService PiclBmpServiceInstance => _piclBmpService ?? (_piclBmpService = new PiclBmpService());
        /// <summary>
        /// Set to the current time whenever LoadSupplyFromPrinterAndPartsDb gets part information
        /// from a printer; stays MinValue until then.
        /// </summary>
        public static DateTime LastNonAeppBidiCheck { get; set; } = DateTime.MinValue;
        #endregion

        #region private fields
        /// <summary>
        /// This is to prevent concurrent connections/disconnections, which are a potential problem.
        /// We would better leave this as a singleton than as an instance of the PrinterConnectionHelper class.
        /// </summary>
        static readonly SemaphoreSlim _connectionSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Counts Connecting states reported by the engine since the last Connected state; only the
        /// value 1 shows a snackbar.
        /// </summary>
        static int _prepareToConnectAgainCount = 0;
        /// <summary>
        /// Re-entry guard for ConnectBLEPrinter: a second call while one is running returns at once
        /// without connecting.
        /// </summary>
        static bool _connecting;
        /// <summary>
        /// In-memory only, keyed by printer Id. It is filled only for printers that are neither
        /// PICL-enabled nor BMP and is read by GetLastDiscoveredRibbonInPrinter.
        /// </summary>
        static readonly Dictionary<Guid, Color> _lastDiscoveredRibbonColorPerPrinterDictionary = new Dictionary<Guid, Color>();
        /// <summary>
        /// Set when an analytics upload starts on a Connected status; cleared by any other status.
        /// </summary>
        static bool _uploadAnalyticsCalled = false;
        #endregion

        #region public methods
        /// <summary>
        /// Returns the part loaded into the printer. Returns null if not connected to printer, or if no part is currently loaded.
        /// </summary>
        public static async Task<LabelPartInfo> GetPartLoadedInPrinter(bool showLoadingSpinner = false, bool tryToConnect = false)
        {
            // Stays null through every branch that can't produce a part, and the later fallback to
            // the stored last part then applies.
            LabelPartInfo partInfo = null;
            var selectedPrinterInformation = AppSettings.SelectedPrinterInformation;
            
            // With no selected printer there is nothing to query or look up, so no spinner is
            // shown either.
            if (selectedPrinterInformation == null)
            {
                return null;
            }

            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.ShowLoadingSpinner("PrinterStatus_ConnectingMessage");
            }

            // BLE printers are always queried, with no connection check and no tryToConnect
            // needed.
            if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(selectedPrinterInformation))
            {
               PrinterPartCheckResult checkResult = await LoadSupplyFromPrinterAndPartsDb(selectedPrinterInformation);
               
               if (checkResult != null)
               {
                   // DefaultYNumber is set on the object returned by Clone, using the YNumber the
                   // printer reported for the loaded part.
                   partInfo = checkResult.DbPartInfo?.Clone();
                   if (partInfo != null)
                   {
                       partInfo.DefaultYNumber = checkResult.LoadedPartInfo?.YNumber;
                   }
               }
            }
            else if (!selectedPrinterInformation.IsPiclEnabled && !selectedPrinterInformation.IsBmpProtocol && !tryToConnect)
            {
                partInfo = GetLastDiscoveredPartInPrinter(selectedPrinterInformation);
            }
            else if ((selectedPrinterInformation.IsPiclEnabled || selectedPrinterInformation.IsBmpProtocol) && PiclBmpServiceInstance.IsAlreadyConnected(selectedPrinterInformation.PiclConnectionContext) || tryToConnect)
            {
                PrinterPartCheckResult checkResult = await LoadSupplyFromPrinterAndPartsDb(selectedPrinterInformation);
                
                if (checkResult != null) 
                {
                    partInfo = checkResult.DbPartInfo?.Clone();
                    if (partInfo != null)
                    {
                        partInfo.DefaultYNumber = checkResult.LoadedPartInfo?.YNumber;
                    }
                }
            }

            // Any branch that found no part, including a printer query that returned nothing,
            // falls back to the last part stored for this printer Id.
            if (partInfo == null)
            {
                partInfo = GetLastDiscoveredPartInPrinter(selectedPrinterInformation);
            }

            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }

            return partInfo;
        }

        /// <summary>
        /// Returns the ribbon color loaded into the printer. Returns null if not connected to printer, or if no part is currently loaded.
        /// </summary>
        public static async Task<Color?> GetRibbonColorLoadedInPrinter(bool showLoadingSpinner = false, bool tryToConnect = false)
        {
            // Null means no colour known: no selected printer, a PICL/BMP printer that is neither
            // connected nor asked to connect, or no cached colour.
            Color? ribbonColor = null;
            var selectedPrinterInformation = AppSettings.SelectedPrinterInformation;

            if (selectedPrinterInformation == null)
            {
                return null;
            }

            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.ShowLoadingSpinner("PrinterStatus_ConnectingMessage");
            }

            if (selectedPrinterInformation.IsBmpProtocol || selectedPrinterInformation.IsPiclEnabled)
            {
                // For PICL/BMP printers only a live connection or tryToConnect leads to a query;
                // there is no fallback to the cached colour in this branch.
                if (PiclBmpServiceInstance.IsAlreadyConnected(selectedPrinterInformation?.PiclConnectionContext) || tryToConnect)
                {
                    // LoadRibbonColorFromPrinter logs and rethrows, so a failed query ends this
                    // method with that exception.
                    ribbonColor = await LoadRibbonColorFromPrinter(selectedPrinterInformation);
                }
            }
            else
            {
                // Other printers are answered from the in-memory cache that
                // LoadSupplyFromPrinterAndPartsDb fills.
                ribbonColor = GetLastDiscoveredRibbonInPrinter(selectedPrinterInformation);
            }

            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }

            return ribbonColor;
        }

        /// <summary>
        /// Reads the ribbon colour last stored for this printer Id in memory; returns null for a
        /// null printer or a printer with no entry.
        /// </summary>
        public static Color? GetLastDiscoveredRibbonInPrinter(PrinterInformation printerInformation)
        {
            Color? ribbonColor = null;
            if (printerInformation is not null &&
                _lastDiscoveredRibbonColorPerPrinterDictionary.ContainsKey(printerInformation.Id))
            {
                ribbonColor = _lastDiscoveredRibbonColorPerPrinterDictionary[printerInformation.Id];
            }

            return ribbonColor;
        }

        /// <summary>
        /// Open a connection to the specific printer.
        /// </summary>
        /// <param name="printerInfo"></param>
        /// <param name="showLoadingSpinner"></param>
        /// <param name="showPopupOnFailure"></param>
        /// <param name="showAccessoryPicker"></param>
        /// <param name="showSnackbarOnFailure"></param>
        /// <param name="lightweightConnection">Designates that we do not require AirPrint, CUPS, or even a complete device dump for this connection.</param>
        /// <returns></returns>
        public static async Task<bool> ConnectToPrinter(
            PrinterInformation printerInfo, 
            bool showLoadingSpinner = true,
            bool showPopupOnFailure = true,
            bool showAccessoryPicker = true,
            bool showSnackbarOnFailure = false,
            bool lightweightConnection = false)
        {
            // Tracks whether the wait succeeded, so the finally block releases only a semaphore
            // this call holds.
            var tookSemaphore = false;

            try
            {
                // Waits at most 20 seconds for another connect, start or stop to finish; on
                // timeout the call returns false without trying.
                tookSemaphore = await _connectionSemaphore.WaitAsync(TimeSpan.FromSeconds(20));

                // && short-circuits, so the implementation runs only after the semaphore is held.
                return tookSemaphore && 
                       await ConnectToPrinterImplementation(printerInfo, showLoadingSpinner, showPopupOnFailure, showAccessoryPicker, showSnackbarOnFailure, lightweightConnection);
            }
            finally
            {
                if (tookSemaphore)
                {
                    _connectionSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Disconnects and stops monitoring the printer.
        /// </summary>
        /// <param name="printerInfo"></param>
        public static async Task StopMonitoringPrinter(PrinterInformation printerInfo)
        {
            // A null printer does nothing here, unlike ConnectToPrinter, which uses the selected
            // printer in that case.
            if (printerInfo == null)
            {
                return;
            }

            // BLE printers stop through the engine path, which takes the connection semaphore; for
            // every other printer the shared PiclBmpService is stopped without taking it.
            if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo))
            {
                await StopMonitoringBlePrinter(printerInfo);
            }
            else if (PiclBmpServiceInstance != null)
            {
                await PiclBmpServiceInstance.StopService();
            }
        }

        /// <summary>
        /// Disconnects from BLE printer and clears state from Ble Monitoring Engine.
        /// </summary>
        /// <param name="printerInfo"></param>
        /// <param name="dontStopIfNotBeingMonitored"></param>
        /// <param name="clearOwnershipOnPrinter"></param>
        /// <returns></returns>
        static async Task StopMonitoringBlePrinter(PrinterInformation printerInfo, bool dontStopIfNotBeingMonitored = false, bool clearOwnershipOnPrinter = false)
        {
            // Non-BLE printers return before the semaphore is taken, so the cast below can rely on
            // the BLE check.
            if (!PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo))
            {
                return;
            }

            var tookSemaphore = false;

            try
            {
                // Unlike ConnectToPrinter this wait has no timeout, so a stop queues behind a
                // running connect however long that takes.
                await _connectionSemaphore.WaitAsync();
                tookSemaphore = true;

                var blePrinterInfo = printerInfo as BleGenericPrinterInformation;

                // To clear ownership the helper stops monitoring, reconnects briefly to send the
                // clear command, and then stops again below.
                if (clearOwnershipOnPrinter)
                {
                    await BleMonitoringEngine.StopMonitoring(blePrinterInfo.InitialPrinterName, blePrinterInfo.SessionOwnershipGuidAsBytes(), StopMonitoringStrategy.Always);

                    var connectTask = BleMonitoringEngine.StartMonitoring(blePrinterInfo, PiclBmpServiceInstance);
                    // The reconnect gets 5 seconds; if it is slower, or connects without success,
                    // no clear command is sent and the method goes straight to the final stop.
                    var timeoutTask = Task.Delay(5000);

                    var races = await Task.WhenAny(connectTask, timeoutTask);

                    if (races == connectTask && connectTask.Result.Connected)
                    {
                        var command = BleMonitoringEngine.ClearSessionIdentifierOnPrinter(printerInfo);
                        // The helper awaits completion only for an accepted command; a rejected
                        // command is not waited on.
                        if (command.WasAccepted)
                        {
                            await command.Completed.Task;
                        }
                    }
                }

                // DontStopIfNotBeingMonitored lets ForgetPrinter stop only a printer the engine is
                // actually monitoring.
                await BleMonitoringEngine.StopMonitoring(blePrinterInfo.InitialPrinterName, blePrinterInfo.SessionOwnershipGuidAsBytes(),
                    dontStopIfNotBeingMonitored
                        ? StopMonitoringStrategy.DontStopIfNotBeingMonitored
                        : StopMonitoringStrategy.Always);
            }
            finally
            {
                if (tookSemaphore)
                {
                    _connectionSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Restarts engine monitoring for a saved BLE printer. It waits for the stop but not for
        /// the new start, so the semaphore is released while the engine is still connecting.
        /// </summary>
        public static async Task StartMonitoringBlePrinter(PrinterInformation printerInfo, bool appIniting = false)
        {
            ProxyLogger.Instance.Debug(typeof(PrinterConnectionHelper), $"Entering {nameof(StartMonitoringBlePrinter)} for printer {printerInfo?.DebugName}.");

            if (printerInfo == null)
            {
                return;
            }

            if (!PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo))
            {
                return;
            }

            // Printers not found in the saved list by InitialPrinterName are not monitored, so
            // monitoring can't start for a printer that was forgotten or never added.
            if (AppSettings.PrinterInformationList == null)
            {
                return;
            }

            if (AppSettings.PrinterInformationList.FirstOrDefault(item => item.InitialPrinterName == printerInfo.InitialPrinterName) == null)
            {
                return;
            }

            var tookSemaphore = false;

            try
            {
                await _connectionSemaphore.WaitAsync();
                tookSemaphore = true;

                // The engine keys monitoring by InitialPrinterName together with the session
                // ownership GUID bytes.
                var blePrinterInfoKey = printerInfo.InitialPrinterName;

                var ownershipGuid = printerInfo.SessionOwnershipGuidAsBytes();
                // Stopping first clears any earlier monitoring session for this printer before the
                // new start.
                await BleMonitoringEngine.StopMonitoring(blePrinterInfoKey, ownershipGuid, StopMonitoringStrategy.Always);
                // The task returned by StartMonitoring is not awaited; connection results arrive
                // through the engine state handler set up in the static constructor.
                BleMonitoringEngine.StartMonitoring(printerInfo, PiclBmpServiceInstance, appIniting: appIniting);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(PrinterConnectionHelper), ex, $"Error when calling to start monitoring BLE printer.");
                // After logging, the exception is rethrown to the caller; the finally block still
                // releases the semaphore.
                throw;
            }
            finally
            {
                if (tookSemaphore)
                {
                    _connectionSemaphore.Release();
                }
            }
        }

        public static bool IsDeviceConnectedToSameNetworkAsPrinter(WifiPrinterInformation wifiPrinterInformation)
        {
            // On iOS the network check is skipped and always passes.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return true;
            }
            
            // A missing or empty stored SSID returns false; otherwise the stored SSID must equal
            // the device's current network name exactly.
            if (!string.IsNullOrEmpty(wifiPrinterInformation?.Ssid))
            {
                var currentSsid = Common.WifiPrinterServices?.CurrentNetworkName;
                if (wifiPrinterInformation.Ssid == currentSsid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the firmware build number of the currently connected printer, from the PICL properties or the BMP firmware version.
        /// Returns null if the build number cannot be read.
        /// </summary>
        /// <param name="printerInfo"></param>
        /// <returns></returns>
        public static int? GetPiclFirmwareBuildNumber(PrinterInformation printerInfo)
        {
            // There has to be a valid connection to the printer to read firmware build number. Return null if we dont have a valid connection.

            int? firmwareBuildNumberInt = null;

            // Needs a live connection, because the value comes from the service's latest
            // bidirectional properties and not from saved settings.
            if (printerInfo.IsPiclEnabled)
            {
                var piclBidiProperties = PiclBmpServiceInstance.GetLatestBidiProperties();
                foreach (var piclProperty in piclBidiProperties)
                {
                    if (piclProperty.EqualTo(PICLProperties.FirmwareVersion))
                    {
                        // Firmware version is 10.1.9120.2 - take the last number and return the int value
                        var success = int.TryParse(piclProperty.Value.Split('.').LastOrDefault(), out var firmwareBuildNumber);
                        if (!success)
                            break;

                        firmwareBuildNumberInt = firmwareBuildNumber;

                        break;
                    }
                }
            }
            else
            {
                // For BMP printers the version string comes from the service, and the same
                // last-segment rule applies.
                if (printerInfo.IsBmpProtocol &&
                    int.TryParse(PiclBmpServiceInstance.FirmwareVersionNumber.Split('.').LastOrDefault(), out var firmwareBuildNumber))
                {
                    firmwareBuildNumberInt = firmwareBuildNumber;
                }
            }

            return firmwareBuildNumberInt;
        }

        /// <summary>
        /// Changes the printer's name if the name is valid and the printer is PICL enabled.
        /// </summary>
        /// <param name="printerInfo"></param>
        public static void GetPiclProductName(PrinterInformation printerInfo)
        {
            // Despite its name this method returns nothing; it may rename the printer and re-save
            // it as the selected printer.
            if (printerInfo.IsPiclEnabled)
            {
                var piclBidiProperties = PiclBmpServiceInstance.GetLatestBidiProperties();
                foreach (var piclProperty in piclBidiProperties)
                {
                    if (piclProperty.EqualTo(PICLProperties.ProductName))
                    {
                        if (printerInfo.InitialPrinterName.IsValidIpAddress() && piclProperty.Value != "Invalid Value")
                        {
                            printerInfo.InitialPrinterName = piclProperty.Value + "-" + printerInfo.InitialPrinterName;
                            // Assigning to the setting stores the renamed object as the selected
                            // printer, whichever printer was selected before.
                            AppSettings.SelectedPrinterInformation = printerInfo;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a PICL/BMP connection without the spinner and without waiting for it; BLE
        /// printers return at once, and a null printer means the selected one.
        /// </summary>
        public static void ConnectToPrinterBackground(PrinterInformation printerInfo, bool showAccessoryPicker = false, bool showSnackbarOnFailure = false, bool lightweightConnection = false, bool showPopupOnFailure = false)
        {
            if (printerInfo != null && 
                PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo))
            {
                return;
            }

            // The task started here is not stored or awaited, so callers go on at once; errors are
            // caught and logged inside the lambda.
            Task.Factory.StartNew(async () => {
                try
                {
                    await ConnectToPrinter(printerInfo, showLoadingSpinner: false, showPopupOnFailure: showPopupOnFailure, showAccessoryPicker: showAccessoryPicker, showSnackbarOnFailure: showSnackbarOnFailure, lightweightConnection: lightweightConnection);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(typeof(PrinterConnectionHelper), ex, $"Error occurred while connecting to printer in background");
                }
            }, TaskCreationOptions.LongRunning);
        }

        public static async Task ConnectBLEPrinter(PrinterInformation selectedPrinterInformation, System.Func<Task> printerAddedDelegate)
        {
            // Checking and setting the flag is not paired with the semaphore; it only stops a
            // second ConnectBLEPrinter call from starting while one is running.
            if (_connecting)
            {
                return;
            }
            else
            {
                _connecting = true;
            }
            try
            {
                // Holds the saved list for later edits; it is re-read after each forget because
                // ForgetPrinter writes a new list back to AppSettings.
                var printerList = AppSettings.PrinterInformationList;

                // This is a printer that only supports one part. Remove any existing saved printer that supports the part.
                if (selectedPrinterInformation.PrinterData.OneToOnePrinter)
                {
                    // Every saved printer with the same DriverName is forgotten, and ownership is
                    // cleared on the device too, before the new printer is added.
                    var printersThatShareDriver = printerList.Where(p => p.DriverName == selectedPrinterInformation.DriverName);
                    foreach (var printer in printersThatShareDriver)
                    {
                        await ForgetPrinter(printer, clearOwnershipOnPrinter: true);
                        printerList = AppSettings.PrinterInformationList;
                    }
                }

                try
                {
                    // Runs the full connect on the thread pool, with spinner, failure popup and
                    // accessory picker, and waits for its result.
                    var hasSucceeded = await Task.Run(async () => await ConnectToPrinter(selectedPrinterInformation, showLoadingSpinner: true, showPopupOnFailure: true, showAccessoryPicker: true, showSnackbarOnFailure: false, lightweightConnection: false));
                    if (hasSucceeded)
                    {

                        var previousPrinterInfo = AppSettings.SelectedPrinterInformation;

                        // Adds "*" until no saved printer has the same Name: if "Lab" and "*Lab"
                        // already exist, the new printer becomes "**Lab".
                        while (AppSettings.PrinterInformationList.Any(p => p.Name == selectedPrinterInformation.Name))
                        {
                            selectedPrinterInformation.Name = "*" + selectedPrinterInformation.Name;
                        }

                        // The previous selection is kept above so the connected page can get both
                        // the old and the new printer.
                        AppSettings.SelectedPrinterInformation = selectedPrinterInformation;
                        printerList.Add(selectedPrinterInformation);
                        AppSettings.PrinterInformationList = printerList;

                        // The third argument is true when the list now holds more than one
                        // printer.
                        var page = new PrinterSetupPrinterConnectedPage(selectedPrinterInformation, previousPrinterInfo,
                            AppSettings.PrinterInformationList.Count != 1, printerAddedDelegate);

                        await Common.CustomNavigation.PushAsync(page);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from connecting or from saving are logged against the printer's type
                    // and not rethrown.
                    ProxyLogger.Instance.Error(selectedPrinterInformation.GetType(), ex, $"Error when attempting to connect to BLE printer {selectedPrinterInformation.DebugName}.");
                }
            }
            finally
            {
                // Cleared in finally, so a failed or thrown attempt doesn't block later calls.
                _connecting = false;
            }
        }
        #endregion

        /// <summary>
        /// Reads the loaded part from the printer, matches it against the parts database, and
        /// records what was found. It returns a result object and doesn't rethrow; any failure only
        /// sets PartMatches to false.
        /// </summary>
        public static async Task<PrinterPartCheckResult> LoadSupplyFromPrinterAndPartsDb(
            PrinterInformation printerInfo, string expectedPartName = null)
        {
            // An expected part name that is blank or whitespace counts as not given, and the part
            // is then looked up by YNumber only.
            var expectedPartNameSpecified = !string.IsNullOrWhiteSpace(expectedPartName);
            LabelPartInfo supplyInfo = null;
            BiDiPartInfo bidiPartInfo = null;
            // PartMatches starts true, so a result with no part information still reports a match.
            var partMatches = true;
            var relatedPartName = string.Empty;

            try
            {
                // BLE printers that are neither PICL nor BMP are read from the engine's cached
                // PICL state rather than queried.
                if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo)
                    && !printerInfo.IsPiclEnabled && !printerInfo.IsBmpProtocol)
                {
                    var piclState = BleMonitoringEngine.GetBlePiclState();
                    if (piclState is not null)
                    {
                        var identifiedPart = piclState.IdentifiedPart;

                        if (identifiedPart is not null) 
                        {
                            // Detection through ApolloPartIdentifier; when it returns false, the
                            // part information stays null.
                            if (new ApolloPartIdentifier(Common.GetPartsDb()).ProcessBleIdentifiedPart(
                                    identifiedPart,
                                    out var detectionSucceeded,
                                    out var labelAndRibbonCorrelated,
                                    out var partName,
                                    out var labelLength,
                                    out var labelHeight,
                                    out var labelColor,
                                    out var ribbonColor,
                                    out var yNumber))
                            {
                                // The ribbon defaults to black (0,0,0); the reported colour
                                // replaces it only when label and ribbon are correlated and a
                                // colour is present.
                                var ribbonColors = new List<Color> { Color.FromArgb(0, 0, 0) };

                                if (labelAndRibbonCorrelated && ribbonColor.HasValue)
                                {
                                    ribbonColors[0] = ribbonColor.Value;
                                }

                                bidiPartInfo = new BiDiPartInfo
                                {
                                    YNumber = yNumber,
                                    PartName = partName,
                                    RibbonColors = ribbonColors,
                                };
                            }

                        }

                    }
                }
                else
                {
                    // Every other printer is queried through the IPrinter made by CreatePrinter.
                    bidiPartInfo = await CreatePrinter(printerInfo).GetPartInfo().ConfigureAwait(false);

                }

                // With no part information the result has null parts, PartMatches true and an
                // empty related name, and no caches are touched.
                if (bidiPartInfo == null) return new PrinterPartCheckResult
                {
                    DbPartInfo = supplyInfo,
                    LoadedPartInfo = bidiPartInfo,
                    PartMatches = partMatches,
                    RelatedPartName = relatedPartName
                };
                
                LastNonAeppBidiCheck = DateTime.Now;
                var partDb = Common.GetPartsDb();

                // Leading Y characters are stripped for the database key, e.g. "Y12345" becomes
                // "12345".
                var printerYNum = bidiPartInfo.YNumber.TrimStart(new[] { 'Y', 'y' });
                var partMatchesCurrentDb = partDb.GetLabelPartByYNumber(printerYNum) != null;

                // The last-discovered part is stored only when the parts database knows this
                // YNumber, so unknown parts don't replace a stored known one.
                if (partMatchesCurrentDb)
                {
                    SetLastDiscoveredPartByPrinterModel(printerInfo, printerYNum);
                }

                // Only non-PICL, non-BMP printers update the in-memory ribbon cache, taking the
                // first ribbon colour the printer reported.
                if (!printerInfo.IsPiclEnabled && !printerInfo.IsBmpProtocol)
                {
                    if (_lastDiscoveredRibbonColorPerPrinterDictionary.ContainsKey(printerInfo.Id))
                    {
                        _lastDiscoveredRibbonColorPerPrinterDictionary[printerInfo.Id] =
                            bidiPartInfo.RibbonColors.First();
                    }
                    else
                    {
                        _lastDiscoveredRibbonColorPerPrinterDictionary.Add(printerInfo.Id, bidiPartInfo.RibbonColors.First());
                    }
                }

                // With a null part name, DbPartInfo stays null even though LoadedPartInfo is set.
                if (bidiPartInfo.PartName != null)
                {
                    if (expectedPartNameSpecified)
                    {
                        supplyInfo = partDb.GetLabelPartByName(expectedPartName);
                        // Checks whether the printer's part name and YNumber fit the expected
                        // part; the log line records the names and the result.
                        partMatches = supplyInfo.MatchesPrinterPartName(bidiPartInfo.PartName, bidiPartInfo.YNumber, out relatedPartName);

                        ProxyLogger.Instance.Debug(typeof(PrinterConnectionHelper), $"Label part name: {expectedPartName}, bidi part name: {bidiPartInfo.PartName}. Family? {partMatches}");
                    }
                    else
                    {
                        supplyInfo = partDb.GetLabelPartByYNumber(bidiPartInfo.YNumber);
                    }

                    relatedPartName = bidiPartInfo.PartName;

                    if (supplyInfo == null)
                    {
                        // When the database has no entry, a part definition is built from the
                        // printer's own part information.
                        supplyInfo = await PartDefinitionHelper.CreateLabelPartInfo(printerInfo, bidiPartInfo);
                    }
                }
            }
            catch (Exception)
            {
                // Whatever was gathered before the failure is still returned, with PartMatches set
                // to false.
                partMatches = false;
            }

            return new PrinterPartCheckResult
            {
                DbPartInfo = supplyInfo,
                LoadedPartInfo = bidiPartInfo,
                PartMatches = partMatches,
                RelatedPartName = relatedPartName
            };
        }

        /// <summary>
        /// BLE printer information gets a PiclBmpBlePrinter directly; every other type is built by
        /// the IPrinterFactory resolved from the DI container.
        /// </summary>
        public static IPrinter CreatePrinter(PrinterInformation printerInfo)
        {
            if (printerInfo is BleGenericPrinterInformation)
            {
                return new PiclBmpBlePrinter(printerInfo);
            }

            return CymeNia.Common.DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(printerInfo);
        }

        public static async Task<Color> LoadRibbonColorFromPrinter(PrinterInformation printerInfo)
        {
            try
            {
                // Queries the printer for its ribbon colour; exceptions are logged and rethrown so
                // callers see the failure.
                return await CreatePrinter(printerInfo).GetRibbonColor();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(PrinterConnectionHelper), ex, $"Error getting ribbon color from printer Name.");
                throw;
            }
        }

        /// <summary>
        /// Returns the last part that was loaded into the printer before it was permanently disconnected.
        /// </summary>
        public static LabelPartInfo GetLastDiscoveredPartInPrinter(PrinterInformation printerInformation)
        {
            // Unlike most lookups here, a null printer throws instead of returning null.
            if (printerInformation == null)
                throw new ArgumentNullException(nameof(printerInformation));

            // This dictionary maps printer Id to the YNumber stored by
            // SetLastDiscoveredPartByPrinterModel.
            var previousPartsDictionary = AppSettings.LastDiscoveredPrinterPartPerPrinterDictionaryInstance;

            if (!previousPartsDictionary.ContainsKey(printerInformation.Id))
                return null;

            var previousPart = previousPartsDictionary[printerInformation.Id];

            // Returns null when the parts database is unavailable or no longer has the stored
            // YNumber.
            var labelPartInfo = Common.GetPartsDb()
                ?.GetLabelPartByYNumber(previousPart)
                ?.Clone();

            if (labelPartInfo != null)
            {
                // DefaultYNumber is set on the cloned object to the stored value.
                labelPartInfo.DefaultYNumber = previousPart;
            }

            return labelPartInfo;
        }

        /// <summary>
        /// Returns the stored upload time text for a settings key, or null when none is stored; a
        /// null key throws.
        /// </summary>
        public static string GetLastAnalyticsUploadTimeForPrinter(string printerSettingsKey)
        {
            if (printerSettingsKey == null) throw new ArgumentNullException(nameof(printerSettingsKey));

            var previousPrinterAnalyticsTimeUploadDictionary = AppSettings.LastAnalyticsUploadTimePerPrinterDictionaryInstance;

            if (!previousPrinterAnalyticsTimeUploadDictionary.ContainsKey(printerSettingsKey))
                return null;

            return previousPrinterAnalyticsTimeUploadDictionary[printerSettingsKey];
        }

        /// <summary>
        /// Stores the upload time text for a key, adding or overwriting it; null arguments throw.
        /// </summary>
        public static void SetLastAnalyticsUploadTimeByPrinterModel(string printerSettingsKey, string time)
        {
            if (printerSettingsKey == null) throw new ArgumentNullException(nameof(printerSettingsKey));
            if (time == null) throw new ArgumentNullException(nameof(time));

            var previousPrinterAnalyticsTimeUploadDictionary = AppSettings.LastAnalyticsUploadTimePerPrinterDictionaryInstance;

            if (previousPrinterAnalyticsTimeUploadDictionary.ContainsKey(printerSettingsKey))
            {
                previousPrinterAnalyticsTimeUploadDictionary[printerSettingsKey] = time;
            }
            else
            {
                previousPrinterAnalyticsTimeUploadDictionary.Add(printerSettingsKey, time);
            }

            // Assigning the dictionary back runs the AppSettings setter; the in-place edit alone
            // would not go through it.
            AppSettings.LastAnalyticsUploadTimePerPrinterDictionaryInstance = previousPrinterAnalyticsTimeUploadDictionary;
        }

        /// <summary>
        /// Removes a printer from the saved list, stops its connection, picks another selected
        /// printer when needed, and raises PrinterForgottenEvent; a null printer does nothing.
        /// </summary>
        public static async Task ForgetPrinter(PrinterInformation printerInformation, bool clearOwnershipOnPrinter = false)
        {
            if (printerInformation == null)
            {
                return;
            }
            
            #region Android Printer UnPairing

            // On Android, a printer with a Droid Bluetooth context is also unpaired by MAC
            // address; a failed unpair is logged and forgetting goes on.
            if (Container.GetInstance<IDevice>().IsDroid())
            {
                if (printerInformation.PiclConnectionContext is DroidBluetoothConnectionContext connectionContext)
                {
                    try
                    {
                        Common.BluetoothPrinterServices.UnPairDevice(connectionContext.MacAddress);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(typeof(PrinterOptionsView),ex,"Did not successfully un-pair printer");
                    }
                }
            }

            #endregion

            var printers = AppSettings.PrinterInformationList;
            if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInformation))
            {
                var blePrinterInfo = printerInformation as BleGenericPrinterInformation;
                // When no saved BLE printer has both this name and this ownership GUID, the call
                // returns before any change or event, so forgetting the same printer twice does
                // nothing the second time.
                if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInformation) && !printers.OfType<BleGenericPrinterInformation>().Any(item2 => item2.InitialPrinterName == blePrinterInfo.InitialPrinterName && item2.SessionOwnershipGuid == blePrinterInfo.SessionOwnershipGuid))
                {
                    return;
                }

                // Removes every saved entry with the same InitialPrinterName, not just the one
                // matching the ownership GUID.
                printers.RemoveAll(p => printerInformation.InitialPrinterName == p.InitialPrinterName);
                if (printers.Count == 0)
                {
                    AppSettings.SelectedPrinterInformation = null;
                }

                AppSettings.PrinterInformationList = printers;
                // The list is saved before monitoring is stopped, and stopping takes the
                // connection semaphore, so this waits behind any running connect.
                await StopMonitoringBlePrinter(printerInformation, dontStopIfNotBeingMonitored: true, clearOwnershipOnPrinter: clearOwnershipOnPrinter);
            }
            else if (printerInformation.IsPiclEnabled || printerInformation.IsBmpProtocol)
            {
                var selectedPrinterInformation = AppSettings.SelectedPrinterInformation;

                // PICL/BMP printers are matched by equal connection context; a printer with no
                // context removes nothing.
                printers.RemoveAll(p => printerInformation.PiclConnectionContext != null && printerInformation.PiclConnectionContext!.Equals(p.PiclConnectionContext));

                if (printers.Count == 0)
                {
                    AppSettings.SelectedPrinterInformation = null;
                }

                AppSettings.PrinterInformationList = printers;

                // The shared service is stopped and its cached connection cleared only when the
                // forgotten printer's context equals the selected printer's.
                if (selectedPrinterInformation != null && selectedPrinterInformation.PiclConnectionContext != null && selectedPrinterInformation.PiclConnectionContext!.Equals(printerInformation.PiclConnectionContext))
                {
                    await PiclBmpServiceInstance.StopServiceAndClearCachedConnection(true);
                }
            }
            else
            {
                // Other printers are matched by InitialPrinterName, and nothing needs to be
                // stopped.
                printers.RemoveAll(p => printerInformation.InitialPrinterName == p.InitialPrinterName);

                AppSettings.PrinterInformationList = printers;
            }

            if (printers.Count>0)
            {
                // When the forgotten printer was selected, the last printer in the list becomes
                // selected, and a PICL/BMP choice is connected in the background.
                if (printerInformation.InitialPrinterName.Equals(AppSettings.SelectedPrinterInformation?.InitialPrinterName))
                {
                    AppSettings.SelectedPrinterInformation = printers[printers.Count - 1];

                    if(AppSettings.SelectedPrinterInformation.IsPiclEnabled || AppSettings.SelectedPrinterInformation.IsBmpProtocol)
                    {
                        ConnectToPrinterBackground(AppSettings.SelectedPrinterInformation);
                    }
                }
            }
            else if(printers.Count == 0)
            {
                AppSettings.SelectedPrinterInformation = null;
            }

            // Ribbon settings are keyed by the display Name, not by Id.
            LastUsedRibbonPerPrinterAppSettingsManager.DeleteSettingsForPrinter(printerInformation.Name);

            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Printing", "Forget Printer", "Printer Forgotten"));

            PrinterForgottenEvent?.Invoke(null, printerInformation);
        }

        /// <summary>
        /// Renames a saved printer; the same name does nothing, and a name already used by another
        /// printer shows an alert and changes nothing.
        /// </summary>
        public static async Task ChangePrinterName(PrinterInformation printer, string input)
        {
            if (string.Equals(printer.Name, input))
            {
                return;
            }

            var printers = AppSettings.PrinterInformationList;
            if (printer.IsPiclEnabled)
            {
                //Don't change the name if there's another printer called that name
                if (printers.Any(p => p.Name == input && !printer.Id.Equals(p.Id)))
                {
                    // The alert is shown on the first page of the navigation stack.
                    await Common.CustomNavigation.NavigationStack.First().DisplayAlert("AppName".Localize(), string.Format("SaveLabelView_Overwrite".Localize(), input), "OK".Localize());
                    return;
                }

                foreach (var p in printers)
                {
                    if (printer.IsPiclEnabled)
                    {
                        if (printer.Id.Equals(p.Id))
                        {
                            // Ribbon settings are moved to the new name before Name changes,
                            // because the old name is the key.
                            LastUsedRibbonPerPrinterAppSettingsManager.RenamePrinterForSettings(p.Name, input);
                            p.Name = input;

                            // The selected printer is replaced with the renamed list entry only
                            // when it has the same Id; analytics are logged only in that case.
                            if (printer.Id.Equals(AppSettings.SelectedPrinterInformation.Id))
                            {
                                AppSettings.SelectedPrinterInformation = p;
                                AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Printing", "Rename Printer", "Printer Renamed"));

                            }

                            break;
                        }
                    }
                }

                AppSettings.PrinterInformationList = printers;
            }
            else
            {
                // Here any printer already using the name blocks the rename, with no Id check.
                if (printers.Any(p => p.Name == input))
                {
                    await Common.CustomNavigation.NavigationStack.First().DisplayAlert("AppName".Localize(), string.Format("SaveLabelView_Overwrite".Localize(), input), "OK".Localize());
                    return;
                }

                // Computed before the rename, because the comparison uses the old name.
                var selectedPrinterInformationChanged = AppSettings.SelectedPrinterInformation.Name.Equals(printer.Name);

                // The entry found by old name is removed and the renamed object is added at the
                // end of the list, so the printer's position moves to last.
                printers.Remove(printers.First(p => p.Name.Equals(printer.Name)));

                LastUsedRibbonPerPrinterAppSettingsManager.RenamePrinterForSettings(printer.Name, input);
                printer.Name = input;

                printers.Add(printer);

                AppSettings.PrinterInformationList = printers;

                // Stores the new name as the friendly name for this InitialPrinterName.
                AppSettings.SetPreviousFriendlyPrinterName(printer.InitialPrinterName, input);


                if (selectedPrinterInformationChanged)
                {
                    AppSettings.SelectedPrinterInformation = printer;
                }

                AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Printing", "Rename Printer", "Printer Renamed"));
            }
        }
        #region private methods
        /// <summary>
        /// Does the connect while ConnectToPrinter holds the semaphore. On failure it may block on
        /// a popup until the user dismisses it, then offers a reconnect snackbar, and on success
        /// raises ConnectedToPrinterEvent.
        /// </summary>
        private static async Task<bool> ConnectToPrinterImplementation(
            PrinterInformation printerInfo, 
            bool showLoadingSpinner = true,
            bool showPopupOnFailure = true,
            bool showAccessoryPicker = true,
            bool showSnackbarOnFailure = false,
            bool lightweightConnection = false)
        {
            // Use the selected printer if the printerInfo isn't specified
            if (printerInfo == null)
            {
                // With neither a printer passed in nor one selected, there is nothing to connect
                // to.
                if (AppSettings.SelectedPrinterInformation == null)
                    return false;
            
                printerInfo = AppSettings.SelectedPrinterInformation;
            }

            var connected = false;
            var showDontHaveOwnership = false;
            var showMTUIsTooSmall = false;


            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.ShowLoadingSpinner("PrinterStatus_ConnectingMessage");
            }
            
            if (PE.PrinterServices.BleGenericPrinterInformationHelper.IsBlePrinter(printerInfo))
            {
                //Connect through PICL BLE
                var ownershipGuid = ((BleGenericPrinterInformation)printerInfo).SessionOwnershipGuidAsBytes();

                // Any earlier monitoring for this printer is stopped, so every attempt starts from
                // a stopped engine.
                await BleMonitoringEngine.StopMonitoring(printerInfo.InitialPrinterName, ownershipGuid, StopMonitoringStrategy.Always);

                // One timeout covers all retries: ELMLite gets 10 seconds in total, other builds
                // 20, not per attempt.
                var timeoutTask = Task.Delay(Common.IsELMLite ? TimeSpan.FromSeconds(10) : TimeSpan.FromSeconds(20));
                var timedOut = false;

                while (true)
                {
                    var connectTask = BleMonitoringEngine.StartMonitoring(printerInfo, PiclBmpServiceInstance);

                    // Each attempt races the timeout task created once, so a slow attempt leaves
                    // less time for the ones after it.
                    if (await Task.WhenAny(connectTask, timeoutTask) != connectTask)
                    {
                        timedOut = true;
                        break;
                    }

                    var result = connectTask.Result;
                    connected = result.Connected;

                    if (connected)
                        break;

                    // A printer with no owner stops all monitoring and fails without the ownership
                    // popup.
                    if (result.Ownership == Ownership.PrinterHasNoOwnership)
                    {
                        await BleMonitoringEngine.StopMonitoring(null, null, StopMonitoringStrategy.Always);

                        showDontHaveOwnership = false;
                        break;
                    }

                    // A printer owned by someone else stops all monitoring and sets the flag that
                    // shows the ownership popup later.
                    if (result.Ownership == Ownership.OwnedBySomeoneElse)
                    {
                        await BleMonitoringEngine.StopMonitoring(null, null, StopMonitoringStrategy.Always);

                        showDontHaveOwnership = true;
                        break;
                    }

                    // This error ends the loop without stopping monitoring and without any
                    // specific popup flag.
                    if (result.BleConnectError == BleConnectError.RemoteOwnershipWasPreviouslyTakenAway)
                    {
                        ProxyLogger.Instance.Info(typeof(PrinterConnectionHelper),
                            $"PrinterConnectionHelper.ConnectToPrinter - remote ownership was previously taken away - {printerInfo.DebugName}");
                        break;
                    }

                    // An MTU that is too small stops monitoring and chooses the slow-Bluetooth
                    // popup.
                    if (result.BleConnectError == BleConnectError.MTUIsTooSmall)
                    {
                        await BleMonitoringEngine.StopMonitoring(null, null, StopMonitoringStrategy.Always);
                        showMTUIsTooSmall = true;
                        break;
                    }

                    // Every other connect error is retried after 500 ms until the shared timeout
                    // runs out.
                    ProxyLogger.Instance.Info(typeof(PrinterConnectionHelper),
                        $"PrinterConnectionHelper.ConnectToPrinter - retrying connection to {printerInfo.DebugName} {result.BleConnectError}");
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }

                if (timedOut)
                {
                    // On timeout all monitoring is stopped and the attempt counts as failed.
                    connected = false;

                    await BleMonitoringEngine.StopMonitoring(null, null, StopMonitoringStrategy.Always);
                }
            }
            else
            {
                // Non-BLE printers connect through the PICL/BMP service, which is reused when it
                // is already connected to this context.
                connected = await ConnectToPiclPrinter(printerInfo, showAccessoryPicker, lightweightConnection);
            }

            if (showLoadingSpinner)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }

            if (!connected && showPopupOnFailure)
            {
                // Starts at zero, so the wait at the end of this block lasts until a popup action,
                // or a direct CancelAction call, releases it.
                var semaphore = new SemaphoreSlim(0);
                void CancelAction() => semaphore.Release();
                void CancelAndClosePopupsAction()
                {
                    semaphore.Release();
                    Common.CustomNavigation.CloseAllPopups();
                }

                // Releases the wait before reconnecting, so this call can return and free the
                // connection semaphore that the new ConnectToPrinter waits up to 20 seconds for.
                async void NavigationNotBeingMonitored()
                {
                    semaphore.Release();

                    Common.CustomNavigation.CloseAllPopups();

                    await ConnectToPrinter(printerInfo, true, true, showAccessoryPicker, showSnackbarOnFailure, lightweightConnection);
                }

                if (printerInfo.IsPiclEnabled || printerInfo.IsBmpProtocol)
                {
                    var connectionContext = PiclBmpServiceInstance.ConnectionContext;

                    // With Bluetooth off, only an Android Bluetooth context shows the instructions
                    // popup; other contexts release the wait at once without a popup.
                    if (!Common.BluetoothPrinterServices.IsBluetoothEnabled)
                    {
                        if (connectionContext is DroidBluetoothConnectionContext)
                        {
                            await Common.CustomNavigation.OpenPopupMessage(
                                "PrinterSetup_BTDisabled".Localize(), 
                                "PrinterSetup_BTInstructions".Localize(), 
                                acceptAction: CancelAction);
                        }
                        else
                        {
                            CancelAction();
                        }
                    }
                    else if (showDontHaveOwnership)
                    {
                        // On the printer status page the ownership failure shows no popup and
                        // releases the wait at once.
                        if (Common.CustomNavigation.NavigationStack.LastOrDefault() is PrinterStatusPage)
                        {
                            CancelAction();
                        }
                        else
                        {
                            await Common.CustomNavigation.OpenPopupMessage(
                                "PrinterStatus_Disconnected".Localize(),
                                "PrinterStatus_CannotConnectBlePrinterMessageNoOwnershipM610".Localize(),
                                acceptAction: CancelAction);
                        }
                    }
                    else
                    {
                        await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_NoLongerAvailable".Localize(), "PrinterStatus_CannotConnect".Localize(), acceptAction: CancelAction);
                    }
                }
                else
                {
                    // trying to connect to wifi direct, but are not connected to wifi direct printer hotspot
                    if (printerInfo is WifiPrinterInformation wifiPrinterInformation &&
                        wifiPrinterInformation.IsWifiDirect && !IsDeviceConnectedToSameNetworkAsPrinter(wifiPrinterInformation))
                    {
                        var wifiDirectNetworkErrorPopup = new WifiDirectNetworkErrorPopup(new WifiDirectNetworkErrorViewModel() { RetryAction = NavigationNotBeingMonitored, CancelAction = CancelAndClosePopupsAction});
                        await Common.CustomNavigation.OpenPopup(wifiDirectNetworkErrorPopup);
                    }
                    else if (showMTUIsTooSmall)
                    {
                        await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_Disconnected".Localize(), "PrinterStatus_CannotConnectBlePrinterMessageBluetoothTooSlow".Localize(), acceptAction: CancelAction); 
                    }
                    else if (showDontHaveOwnership)
                    {
                        if (Common.CustomNavigation.NavigationStack.LastOrDefault() is PrinterStatusPage)
                        {
                            CancelAction();
                        }
                        else
                        {
                            await Common.CustomNavigation.OpenPopupMessage(
                                "PrinterStatus_Disconnected".Localize(),
                                "PrinterStatus_CannotConnectBlePrinterMessageNoOwnership".Localize(),
                                acceptAction: CancelAction);
                        }
                    }
                    else if (Common.CustomNavigation.NavigationStack.LastOrDefault() is PrinterStatusPage)
                    {
                        CancelAction();
                    }
                    else
                    {
                        await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_NoLongerAvailable".Localize(), "PrinterStatus_CannotConnect".Localize(), acceptAction: CancelAction);
                    }
                }

                // The method stays here until the user dismisses whichever popup was shown.
                await semaphore.WaitAsync();
            }

            if (!connected && showSnackbarOnFailure)
            {
                // Any snackbar already showing is dismissed first so the failure snackbar replaces
                // it.
                await Common.CustomNavigation.DismissSnackbarMessage();

                var semaphore = new SemaphoreSlim(0);

                void CancelAction() => semaphore.Release();

                var connectionContext = PiclBmpServiceInstance.ConnectionContext;

                // A Bluetooth context with Bluetooth off shows the instructions popup instead of
                // the reconnect snackbar.
                if ((connectionContext is DroidBluetoothConnectionContext ||
                     connectionContext is iOSBluetoothConnectionContext) &&
                    !Common.BluetoothPrinterServices.IsBluetoothEnabled)
                {
                    await Common.CustomNavigation.OpenPopupMessage(
                        "PrinterSetup_BTDisabled".Localize(), 
                        "PrinterSetup_BTInstructions".Localize(),
                        acceptAction: CancelAction);
                }
                else
                {
                    // The Reconnect action calls ConnectToPrinter again with snackbar-on-failure
                    // on and popups off, so each failed reconnect offers the snackbar again.
                    await Common.CustomNavigation.ShowSnackbarMessage(
                        "PrinterStatus_Unavailable".Localize(),
                        "PrinterStatus_Reconnect".Localize(),
                        () => ConnectToPrinter(
                            printerInfo, 
                            showLoadingSpinner: false, 
                            showPopupOnFailure: false, 
                            showAccessoryPicker: true, 
                            showSnackbarOnFailure: true,
                            lightweightConnection),
                        10);
                }
            }

            if (connected)
            {
                // A success clears any leftover failure snackbar before subscribers are told.
                await Common.CustomNavigation.DismissSnackbarMessage();

                ConnectedToPrinterEvent?.Invoke(null, EventArgs.Empty);
            }

            return connected;
        }

        private static async Task<bool> ConnectToPiclPrinter(
            PrinterInformation printerInfo,
            bool showAccessoryPicker,
            bool lightweightConnection)
        {
            var connected = false;
            // An existing connection to the same context counts as connected without restarting
            // the service.
            if (PiclBmpServiceInstance.IsAlreadyConnected(printerInfo?.PiclConnectionContext))
            {
                connected = true;
            }
            else
            {
                try
                {
                    connected = await PiclBmpServiceInstance.StartService(
                        printerInfo?.PiclConnectionContext,
                        showAccessoryPicker: showAccessoryPicker,
                        isPiclEnabled: printerInfo.IsPiclEnabled,
                        driverName: printerInfo.DriverName,
                        lightweightConnection: lightweightConnection);
                }
                catch
                {
                    // Any exception from starting the service counts as a failed connect and is
                    // not passed on.
                    connected = false;
                }
            }

            if (connected)
            {
                // After connecting, the part is read to refresh the stored part, ribbon cache and
                // LastNonAeppBidiCheck; the returned result is not used here.
                await LoadSupplyFromPrinterAndPartsDb(printerInfo);
                GetPiclProductName(printerInfo);
            }

            return connected;
        }

        /// <summary>
        /// Stores or overwrites the YNumber for this printer Id and writes the dictionary back
        /// through the AppSettings setter; null arguments throw.
        /// </summary>
        private static void SetLastDiscoveredPartByPrinterModel(PrinterInformation printerInformation, string partYNumber)
        {
            if (printerInformation == null)
                throw new ArgumentNullException(nameof(printerInformation));
            if (partYNumber == null)
                throw new ArgumentNullException(nameof(partYNumber));

            var previousPartsDictionary = AppSettings.LastDiscoveredPrinterPartPerPrinterDictionaryInstance;

            if (previousPartsDictionary.ContainsKey(printerInformation.Id))
            {
                previousPartsDictionary[printerInformation.Id] = partYNumber;
            }
            else
            {
                previousPartsDictionary.Add(printerInformation.Id, partYNumber);
            }

            AppSettings.LastDiscoveredPrinterPartPerPrinterDictionaryInstance = previousPartsDictionary;
        }

        public static void UploadAnalyticsFile(PrinterInformation printerInformation)
        {
            //Upload analytics file
            if (printerInformation != null)
            {
                try
                {
                    // Upload happens only when the printer database says this driver and the
                    // service's current firmware version support analytics.
                    var db = Common.GetPrinterSpecificDb();
                    var isAnalyticsCapable = db.IsAnalyticsCapable(printerInformation.DriverName, PiclBmpServiceInstance.FirmwareVersionNumber);

                    if (isAnalyticsCapable)
                    {
                        var analyticsItem = new PrinterAnalytics(printerInformation, AppSettings.ClientId.ToString());
                        // The file download runs without being awaited; its errors go to the log
                        // callback and not to this method.
                        analyticsItem.GetPrinterAnalyticsFileAsync().SafeFireAndForget(ex =>
                        {
                            ProxyLogger.Instance.Error(typeof(PrinterConnectionHelper), ex, "Analytics error");
                        });
                    }
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(PrinterAnalytics), e, "Error uploading Analytics file from: " + printerInformation.InitialPrinterName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Event data for BlePrinterPiclStateChangedEvent: the reporting printer and the engine's
        /// PICL state read at callback time.
        /// </summary>
        public class BlePrinterPiclStateChangedEventArgs
        {
            public PrinterInformation PrinterInformation { get; set; }

            public BlePiclState PiclState { get; set; }

            public BlePrinterPiclStateChangedEventArgs(PrinterInformation printerInformation, BlePiclState piclState)
            {
                PrinterInformation = printerInformation;
                PiclState = piclState;
            }
        }
    }
}

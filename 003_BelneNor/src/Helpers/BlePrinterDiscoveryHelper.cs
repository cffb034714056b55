/*
 * Keeps a filtered list of BLE printers found by BleDiscoveryService and publishes it through
 * PrintersListChangedEvent. RestartBleScanner stops any scan, clears the list and starts a new
 * scan with OnBleDeviceListChanged as its callback. That callback queries the session's devices
 * and either keeps only or excludes the "MM100BT" driver, depending on Common.IsELMLite. It then
 * replaces Printers and raises the event. A boolean flag makes restart or stop calls do nothing
 * while another one is running.
 */
using Microsoft.Maui.Devices;
using PE.Ble;
using PE.PrinterServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BelneNor.Helpers
{
    public static class BlePrinterDiscoveryHelper
    {
        static bool _bleScannerLock = false;
        public static event EventHandler<IEnumerable<BleGenericPrinterInformation>> PrintersListChangedEvent;
        /// <summary>
        /// Declared async void, so callers cannot await the restart or observe its completion.
        /// </summary>
        public static async void RestartBleScanner()
        {
            if (!_bleScannerLock)
            {
                try
                {
                    _bleScannerLock = true;
                    await BleDiscoveryService.Stop();
                    Printers.Clear();
                    await BleDiscoveryService.Start(OnBleDeviceListChanged);
                }
                finally
                {
                    _bleScannerLock = false;
                }
            }
        }

        public static Task StopBleScanner()
        {
            if (!_bleScannerLock)
            {
                try
                {
                    _bleScannerLock = true;
                    return BleDiscoveryService.Stop();
                }
                finally
                {
                    _bleScannerLock = false;
                }
            }
            return Task.CompletedTask;
        }

        static void OnBleDeviceListChanged(Guid sessionGuid)
        {
            // On Android the update runs on the callback's own thread. Other platforms marshal it
            // to the main thread before the list is replaced and handlers run.
            if (DeviceInfo.Platform == DevicePlatform.Android)
                OnBleDeviceListChangedInternal(sessionGuid);
            else
                MainThread.BeginInvokeOnMainThread(() => OnBleDeviceListChangedInternal(sessionGuid));
        }

        static void OnBleDeviceListChangedInternal(Guid sessionGuid)
        {
            var printers = BleDiscoveryService.QueryDiscoveredDevices(sessionGuid);
            // A null result keeps the previous list and raises no event.
            if (printers is null)
                return;
            if (Common.IsELMLite)
                Printers = printers.Where(printer => printer.DriverName == "MM100BT").ToList();
            else
                Printers = printers.Where(printer => printer.DriverName != "MM100BT").ToList();
            // The sender is null because the class is static. Handlers receive the same list
            // instance that Printers exposes.
            PrintersListChangedEvent?.Invoke(null, Printers);
        }

        public static List<BleGenericPrinterInformation> Printers { get; private set; } = new List<BleGenericPrinterInformation>();
    }
}

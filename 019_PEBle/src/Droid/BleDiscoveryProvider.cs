/*
 * Scans for BLE printers on Android. ScanForBleDevices starts a low-latency scan restricted to one
 * service UUID. It blocks the calling thread until stopped is signaled or timeToScan milliseconds
 * pass, then stops the scan while Bluetooth is still on. BleScanCallback matches model codes in
 * each advertised name and builds a BleDeviceForAndroid and a BleGenericPrinterInformation for
 * each match. It passes both arrays to the IDiscoveredBleDevices receiver.
 */
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Android.Runtime;
using PE.PrinterServices;
using CymeNia.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PE.Ble.Droid
{
    public class BleDiscoveryProvider : IBleDiscoveryProvider
    {
        /// <summary>
        /// Used only to reach the Bluetooth system service.
        /// </summary>
        private Context _context;

        public BleDiscoveryProvider(Context context)
        {
            _context = context;
        }

        public void ScanForBleDevices(IDiscoveredBleDevices bleDeviceDiscoveredInterface, TaskCompletionSource<bool> stopped, int timeToScan)
        {
            // The method returns silently when there is no manager, adapter or LE scanner, so the
            // receiver hears nothing.
            var callback = new BleScanCallback(_context, bleDeviceDiscoveredInterface);

            var bluetoothManager = (Android.Bluetooth.BluetoothManager)_context.GetSystemService(Android.Content.Context.BluetoothService);
            var bluetoothAdapter = bluetoothManager?.Adapter;

            var bluetoothLeScanner = bluetoothAdapter?.BluetoothLeScanner;
            if (bluetoothLeScanner == null) return;

            // Only devices advertising this service UUID reach the callback.
            var filter = new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString("0000fd1c-0000-1000-8000-00805f9b34fb")).Build();
            var filters = new List<ScanFilter>();
            filters.Add(filter);
            var settings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).Build();
            AndroidBleApi.StartScan(bluetoothLeScanner, filters, settings, callback);

            // Each wait returns as soon as stopped is signaled, but the elapsed time is checked
            // only after each 1000 ms wait. For example, a timeToScan of 2500 ends after about
            // 3000 ms, and a timeToScan of 0 still scans for one second.
            var startTime = System.DateTime.UtcNow;
            while (true)
            {
                var signaled = stopped.Task.Wait(1000);
                if (signaled) break;

                var now = System.DateTime.UtcNow;
                var diff = now - startTime;
                if (diff.TotalMilliseconds >= timeToScan) break;
            }

            // If Bluetooth was turned off during the scan, StopScan is skipped.
            if (bluetoothAdapter.IsEnabled && bluetoothAdapter.State == Android.Bluetooth.State.On)
                AndroidBleApi.StopScan(bluetoothLeScanner, callback);
        }

        /// <summary>
        /// Turns Android scan results into discovered-printer records and reports them to the
        /// receiver.
        /// </summary>
        internal class BleScanCallback : ScanCallback
        {
            private IDiscoveredBleDevices _bleDeviceDiscoveredInterface;
            private Context _context;

            internal BleScanCallback(Context context, IDiscoveredBleDevices bleDeviceDiscoveredInterface)
            {
                _context = context;
                _bleDeviceDiscoveredInterface = bleDeviceDiscoveredInterface;
            }

            /// <summary>
            /// Reads the first manufacturer-specific data entry and takes bits 2 to 5 of its third
            /// byte as a count from 0 to 15. For example, 0x14 &amp; 0x3c = 0x14, and shifting
            /// right by 2 gives 5. It returns 0 when there is no entry or fewer than three bytes.
            /// </summary>
            int GetM611NumConnections(ScanResult scanResult)
            {
                int result = 0;
                var sparseArray = scanResult.ScanRecord.ManufacturerSpecificData;
                if (sparseArray != null && sparseArray.Size() > 0)
                {
                    var key = sparseArray.KeyAt(0);
                    byte[] bytes = scanResult.ScanRecord.GetManufacturerSpecificData(key);
                    if (bytes != null && bytes.Length > 2)
                    {
                        result = (bytes[2] & 0x3c) >> 2;
                    }
                }
                return result;
            }

            /// <summary>
            /// A failed scan is only logged, and ScanForBleDevices keeps waiting until stop or
            /// timeout.
            /// </summary>
            public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
            {
                ProxyLogger.Instance.Info(this.GetType(), $"OnScanFailed - {errorCode}");
            }

            /// <summary>
            /// Name checks run in order and the first match wins, so a name containing both M511
            /// and M611 is treated as M511. M511 marks copies and collating support, M611 marks
            /// PICL plus a connection count, S3700 and i7500 mark PICL, and M710 and M610 mark BMP.
            /// Names matching none of these are skipped.
            /// </summary>
            public void HandleScanResults(IList<ScanResult> scanResults)
            {
                var bleDevices = new List<BleDevice>();
                var informationAboutBleDevices = new List<BleGenericPrinterInformation>();
                for (int i = 0; i < scanResults.Count; i++)
                {
                    ScanResult result = scanResults[i];
                    if (result == null) continue;
                    var deviceName = result.ScanRecord?.DeviceName;
                    var isPiclEnabled = false;
                    var isBmp = false;
                    var isMS5 = false;
                    var activeConnections = 0;
                    if (!string.IsNullOrWhiteSpace(deviceName))
                    {
                        string driverName = "";
                        if(deviceName.Contains("M511"))
                        {
                            driverName = "M511";
                            isMS5 = true;
                        }
                        else if (deviceName.Contains("M211"))
                        {
                            driverName = "M211";
                        }
                        else if (deviceName.Contains("MM100BT"))
                        {
                            driverName = "MM100BT";
                        }
                        else if (deviceName.Contains("M611"))
                        {
                            driverName = "M611";
                            isPiclEnabled = true;
                            activeConnections = GetM611NumConnections(result);
                        }
                        else if (deviceName.Contains("M710"))
                        {
                            driverName = "M710";
                            isBmp = true;
                        }
                        else if (deviceName.Contains("M610"))
                        {
                            driverName = "M610";
                            isBmp = true;
                        }
                        else if (deviceName.Contains("S3700"))
                        {
                            driverName = "S3700";
                            isPiclEnabled = true;
                        }
                        else if (deviceName.Contains("i7500"))
                        {
                            driverName = "i7500";
                            isPiclEnabled = true;
                        }
                        else
                        {
                            continue;
                        }

                        var bytes = result.ScanRecord.GetBytes();
                        // A result without a Device ends the whole method, so nothing from this
                        // batch is delivered.
                        if (result.Device == null)
                            return;
                        // Each record is keyed by the device address and gets a new Guid on every
                        // sighting, so repeated sightings of one printer carry different Ids.
                        var remoteInformation = new BleGenericPrinterInformation(result.Device.Address)
                        {
                            Name = deviceName,
                            InitialPrinterName = deviceName,
                            DriverName = driverName,
                            IsPiclEnabled = isPiclEnabled,
                            IsBmpProtocol = isBmp,
                            SupportsCopiesAndCollating = isMS5,
                            Id = System.Guid.NewGuid(),
                            ActiveConnections = activeConnections
                        };
                        remoteInformation.Touch();

                        informationAboutBleDevices.Add(remoteInformation);
                        bleDevices.Add(new BleDeviceForAndroid(result.Device));
                    }
                }

                // The receiver is called only when at least one printer matched.
                if (bleDevices.Count < 1 || informationAboutBleDevices.Count < 1) return;

                _bleDeviceDiscoveredInterface.HandleDiscoveredBleDevices(bleDevices.ToArray(), informationAboutBleDevices.ToArray());
            }

            public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult scanResult)
            {
                // A single result goes through the same path as a batch.
                HandleScanResults(new[] { scanResult });
            }

            public override void OnBatchScanResults(IList<ScanResult> scanResults)
            {
                if (scanResults == null)
                    return;
                HandleScanResults(scanResults);
            }
        }
    }
}

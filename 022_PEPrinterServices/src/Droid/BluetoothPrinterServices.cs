/*
 * Android Bluetooth printer discovery and pairing control. Paired devices are listed or announced
 * by matching the start of their names against a few known prefixes. Other devices that report an
 * imaging-printer class are offered as unknown printers. When not limited to paired printers, a
 * system scan is started, and its results arrive as broadcasts through OnReceive. The activity
 * lifecycle methods register and unregister this object as the broadcast receiver, so scan results
 * and state changes are only seen between OnResume and OnPause. A request to turn Bluetooth on is
 * handed to the activity through a callback, and the result comes back through
 * TurnOnBluetoothRequestResult, which completes the pending task.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using CymeNia.Logging;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.OS;
using Java.Lang.Reflect;
using System.Threading.Tasks;
using Java.Util;
using CymeNia.Common.Framework;
using SimpleInjector;

namespace PE.PrinterServices.Droid
{
    public class BluetoothPrinterServices : BroadcastReceiver, IBluetoothPrinterServices, IPrinterServices, IActivityLifetimeEventHandler
    {
        private readonly Context _context;
        private readonly IntentFilter _receiverIntentFilter;
        /// <summary>
        /// Created fresh by each VerifyBluetoothOn call and completed by
        /// TurnOnBluetoothRequestResult.
        /// </summary>
        private TaskCompletionSource<bool> _tcsVerifyBluetoothEnabled;

        private BluetoothAdapter _bluetoothAdapter;
        private BluetoothAdapter BluetoothAdapter
        {
            get
            {
                // Resolved lazily from the system service. While no adapter is found the value
                // stays null, and each access tries again.
                if (_bluetoothAdapter == null)
                {
                    BluetoothManager manager = _context.GetSystemService(Context.BluetoothService) as BluetoothManager;
                    _bluetoothAdapter = manager?.Adapter;
                }

                return _bluetoothAdapter;
            }
        }

        public BluetoothPrinterServices(Context context)
        {
            // Defaults to paired-only, so no scan starts unless a caller clears this flag.
            ShowPairedPrintersOnly = true;
            _context = context;

            // The filter subscribes to four actions, but OnReceive acts only on device-found and
            // adapter-state-changed. Bond-state and disconnect broadcasts pass through without
            // effect.
            _receiverIntentFilter = new IntentFilter();
            _receiverIntentFilter.AddAction(BluetoothDevice.ActionFound);
            _receiverIntentFilter.AddAction(BluetoothAdapter.ActionStateChanged);
            _receiverIntentFilter.AddAction(BluetoothDevice.ActionBondStateChanged);
            _receiverIntentFilter.AddAction(BluetoothDevice.ActionAclDisconnected);
        }

        public event EventHandler<PrinterInformation> PrinterDiscovered;
        /// <summary>
        /// Unknown printers are reported with a factory rather than a finished record, so the
        /// subscriber picks the driver name and the PICL flag before a record is built.
        /// </summary>
        public event EventHandler<Func<string, bool, PrinterInformation>> UnknownPrinterDiscovered;
        public event EventHandler BluetoothStateChanged;
        public event EventHandler AccessoryPickerSuccess;
        public event EventHandler AccessoryPickerFailure;

        public bool ShowPairedPrintersOnly { get; set; }
        public bool IsBluetoothEnabled => BluetoothAdapter != null && BluetoothAdapter.IsEnabled;

        /// <summary>
        /// Calls GetBondedDevices with no driver name, so unknown imaging devices are never
        /// included here.
        /// </summary>
        public IEnumerable<PrinterInformation> BondedDevices
        {
            get { return GetBondedDevices(); }
        }

        public Action HandleRequestForBluetoothOnInActivityCallback { get; set; }

        /// <summary>
        /// This is an iterator, so the Bluetooth check and the device walk run when the result is
        /// enumerated, not when the method is called. If Bluetooth is disabled the result is empty.
        /// Devices with no name are skipped. Name prefixes are tested in order and
        /// case-insensitively, and the first match wins. Both BMP prefixes map to the same driver
        /// name.
        /// </summary>
        public IEnumerable<PrinterInformation> GetBondedDevices(string unknownDeviceDriverName = null, bool unknownDeviceIsPiclPrinter = false)
        {
            if (!IsBluetoothEnabled)
            {
                yield break;
            }

            bool wantUnknownBluetoothDevices = unknownDeviceDriverName != null;
            foreach (BluetoothDevice pairedDevice in BluetoothAdapter?.BondedDevices)
            {
                if (pairedDevice.Name != null)
                {
                    if (pairedDevice.Name.StartsWith("M611", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return pairedDevice.DeviceToInformation("M611", true, false);
                    }                        
                    else if (pairedDevice.Name.StartsWith("BMP51", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return pairedDevice.DeviceToInformation("BMP51(53)", false, true);
                    }
                    else if (pairedDevice.Name.StartsWith("BMP53", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return pairedDevice.DeviceToInformation("BMP51(53)", false, true);
                    }
                    else if (pairedDevice.Name.StartsWith("i5300", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return pairedDevice.DeviceToInformation("i5300", true, false);
                    }
                    else if (wantUnknownBluetoothDevices)
                    {
                        bool isImagingDevice = pairedDevice.BluetoothClass.MajorDeviceClass == MajorDeviceClass.Imaging;
                        bool isPrinterDeviceClass = pairedDevice.BluetoothClass.DeviceClass == Android.Bluetooth.DeviceClass.ImagingPrinter;
                        if (isImagingDevice && isPrinterDeviceClass)
                        {
                            yield return pairedDevice.DeviceToUnknownInformation(unknownDeviceDriverName, unknownDeviceIsPiclPrinter);
                        }
                    }
                }
            }
        }

        public bool SupportsAccessoryPicker => false;

        /// <summary>
        /// Returns at once and does the work on the thread pool, so PrinterDiscovered and
        /// UnknownPrinterDiscovered are raised from a background thread.
        /// </summary>
        public virtual void StartPrinterDiscovery()
        {
            Task.Run(() =>
            {
                ProxyLogger.Instance.Info(GetType(), "Starting printer discovery");

				if (!IsBluetoothEnabled)
				{
					return;
				}
				ProxyLogger.Instance.Info(GetType(), "bluetooth is enabled");


				// Paired devices go through the same handler as scan results, so subscribers see
				// one event stream for both.
				foreach (BluetoothDevice pairedDevice in BluetoothAdapter.BondedDevices)
				{
					OnBluetoothDeviceDiscovered(this, pairedDevice);
				}

				if (!ShowPairedPrintersOnly)
				{
					//Bluetooth device discovery can be a very intensive operation
					if (BluetoothAdapter.IsDiscovering)
					{
						BluetoothAdapter.CancelDiscovery();
					}

					BluetoothAdapter.StartDiscovery();
				}
			});
        }

        public virtual void StopPrinterDiscovery()
        {
            if (!IsBluetoothEnabled)
            {
                return;
            }

            // A scan is only cancelled when the paired-only flag is off, which is the same
            // condition under which StartPrinterDiscovery starts one.
            if (ShowPairedPrintersOnly)
            {
                // Do nothing because we are not currently discovering
                return;
            }
            else
            {
                BluetoothAdapter.CancelDiscovery();
            }
        }

        /// <summary>
        /// Without an activity callback this returns false at once. Otherwise the task stays
        /// pending until TurnOnBluetoothRequestResult is called. The source is created before the
        /// callback runs, so a result reported during the callback still lands on it.
        /// </summary>
        public Task<bool> VerifyBluetoothOn()
        {
            if (HandleRequestForBluetoothOnInActivityCallback == null)
                return Task.FromResult(false);

            _tcsVerifyBluetoothEnabled = new TaskCompletionSource<bool>();
            
           HandleRequestForBluetoothOnInActivityCallback();

            return _tcsVerifyBluetoothEnabled.Task;
        }

        public void TurnOnBluetoothRequestResult(bool granted)
        {
            // TrySetResult ignores a second result for the same request, and nothing happens if no
            // request was made.
            _tcsVerifyBluetoothEnabled?.TrySetResult(granted);
        }

        /// <summary>
        /// Does nothing here, which matches SupportsAccessoryPicker being false.
        /// </summary>
        public void ShowAccessoryPicker(List<string> filteredDeviceNames = null)
        {
            
        }
        
        
        public void UnPairDevice(string macAddress)
        {
            if(BluetoothAdapter == null)
                return;

            if(string.IsNullOrWhiteSpace(macAddress))
                return;

            // Unpairing calls the Java method "removeBond" through Java reflection. A failure
            // there is logged, not thrown.
            BluetoothDevice device = BluetoothAdapter.GetRemoteDevice(macAddress);
            if(device != null)
            {
                try
                {
                    Method method = device.Class.GetMethod("removeBond", null);
                    method.Invoke(device, null);
                }
                catch (System.Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Failed to unpair device.");
                }
            }
        }

      

        public override void OnReceive(Context context, Intent intent)
        {
            if (BluetoothDevice.ActionFound.Equals(intent.Action))
            {
                // The device extra can be null; the handler logs that case and goes no further.
                BluetoothDevice pairedDevice = (BluetoothDevice) intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                OnBluetoothDeviceDiscovered(this, pairedDevice);
            }
            else if (BluetoothAdapter.ActionStateChanged.Equals(intent.Action))
            {
                BluetoothStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Name prefixes are checked in the same order as in GetBondedDevices, with matching driver
        /// names. A device that matches none of them, including one with no name, is tested by
        /// Bluetooth class and reported as an unknown printer only if it is an imaging printer.
        /// </summary>
        protected virtual void OnBluetoothDeviceDiscovered(object sender, BluetoothDevice e)
        {
            if (e == null) // Note that this seems to happen alot
            {                
                ProxyLogger.Instance.Warn(typeof(BluetoothPrinterServices), "BluetoothDevice e is null");
            }
            else if (e.Name != null && e.Name.StartsWith("M611", StringComparison.OrdinalIgnoreCase))
            {
                PrinterDiscovered?.Invoke(this, e.DeviceToInformation("M611", true, false));
            }
            else if (e.Name != null && e.Name.StartsWith("BMP51", StringComparison.OrdinalIgnoreCase))
            {
                
                PrinterDiscovered?.Invoke(this, e.DeviceToInformation("BMP51(53)", false, true));
            }
            else if (e.Name != null && e.Name.StartsWith("BMP53", StringComparison.OrdinalIgnoreCase))
            {
                
                PrinterDiscovered?.Invoke(this, e.DeviceToInformation("BMP51(53)", false, true));
            }
            else if (e.Name != null && e.Name.StartsWith("i5300", StringComparison.OrdinalIgnoreCase))
            {
                
                PrinterDiscovered?.Invoke(this, e.DeviceToInformation("i5300", true, false));
            }
            else
            {
                bool isImagingDevice = e.BluetoothClass.MajorDeviceClass == MajorDeviceClass.Imaging;
                bool isPrinterDeviceClass = e.BluetoothClass.DeviceClass == Android.Bluetooth.DeviceClass.ImagingPrinter;
                if (isImagingDevice && isPrinterDeviceClass)
                {
                    // The lambda captures the device, so the record is built only when the
                    // subscriber calls it with its own driver name and PICL flag.
                    UnknownPrinterDiscovered?.Invoke(this,
                        (unknownPrintDriverName, isPiclEnabled) =>
                        {
                            return e.DeviceToUnknownInformation(unknownPrintDriverName, isPiclEnabled);
                        }
                        );
                }
            }
        }

        public void OnPause()
        {
            try
            {
                // Unregistering a receiver that is not registered throws. It is caught and logged,
                // so a pause followed by destroy does no harm.
                _context.UnregisterReceiver(this);
            }
            catch (Exception ex)
            {                
                ProxyLogger.Instance.Error(typeof(BluetoothPrinterServices), ex, "OnPause error");
            }
        }

        public void OnResume()
        {
            // After registering, the state-changed event is raised so listeners catch up on any
            // change missed while paused.
            _context.RegisterReceiver(this, _receiverIntentFilter);
            BluetoothStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnDestroy()
        {
            try
            {
                _context.UnregisterReceiver(this);
            }
            catch (Exception ex)
            {                
                ProxyLogger.Instance.Error(typeof(BluetoothPrinterServices), ex, "OnDestroy error");
            }
        }        
    }
}

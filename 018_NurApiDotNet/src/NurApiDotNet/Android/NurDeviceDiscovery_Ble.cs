using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;

namespace NurApiDotNet.Android
{
    public class NurDeviceDiscovery_Ble : NurDeviceDiscoveryRefCounted
    {
        public Context context;

        private Dictionary<string, DateTime> mLastReport = new Dictionary<string, DateTime>();

        public NurDeviceDiscovery_Ble(Context ctx)
        {
            this.Scheme = "ble";
            context = ctx;
        }

        private void AddBleDevice(BluetoothDevice device, string name, int rssi)
        {
            if (string.IsNullOrEmpty(name) ||
                !BleScanner.IsBleDevice(device))
                return;

            // At most one report per address every 500 ms. The time is only updated when a report
            // goes out, so results at 0, 300 and 600 ms produce reports at 0 and 600.
            if (mLastReport.ContainsKey(device.Address))
            {
                if ((DateTime.Now - mLastReport[device.Address]).TotalMilliseconds < 500)
                    return;
            }
            mLastReport[device.Address] = DateTime.Now;

            string addr = device.Address.Replace(":", "");
            string name_esc = Uri.EscapeDataString(name);
            string ble_uri = "ble://" + addr + "?name=" + name_esc;
            if (device.BondState != Bond.None)
                ble_uri += "&bonded=true";
            Uri devUri = new Uri(ble_uri);
            NurDeviceDiscoveryEventArgs devDiscoArg = new NurDeviceDiscoveryEventArgs
            {
                Uri = devUri,
                Visible = true
            };
            OnDeviceDiscoveryEvent(devDiscoArg);
        }
        private void NurAndroidDeviceDiscovery_DeviceDiscoveryEvent(object sender, ScanResult scanResult)
        {
            BluetoothDevice device = scanResult.Device;
            string name = scanResult.ScanRecord.DeviceName;
            int rssi = scanResult.Rssi;

            // Only results carrying manufacturer-specific data for this ID, at least one byte
            // long, are reported.
            byte[] nid = scanResult.ScanRecord.GetManufacturerSpecificData(0x04E6);
            if ((nid != null) && (nid.Length >= 1))
            {
                AddBleDevice(device, name, rssi);
            }
        }

        protected override void StartInternal()
        {
            if (!BleScanner.IsInitialized())
                BleScanner.Init(context);

            BleScanner.DeviceDiscoveryEvent += NurAndroidDeviceDiscovery_DeviceDiscoveryEvent;
        }

        protected override void StopInternal()
        {
            BleScanner.DeviceDiscoveryEvent -= NurAndroidDeviceDiscovery_DeviceDiscoveryEvent;
            // Clearing the throttle map lets the next start report every device straight away.
            mLastReport.Clear();
        }

        public override void PeriodicCheck()
        {
            foreach (BluetoothDevice device in BleScanner.GetPairedDevices())
            {
                // Paired devices skip the manufacturer-data filter and are reported with RSSI 0.
                if (device.Name != null && device.Name.StartsWith("EXA"))
                {
                    AddBleDevice(device, device.Name, 0);
                }
            }
        }
    }
}

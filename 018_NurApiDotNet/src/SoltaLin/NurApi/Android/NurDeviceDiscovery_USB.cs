/*
 * Reports attached USB devices whose vendor and product IDs both appear in fixed lists as
 * discovered devices under the "usb" scheme. Each PeriodicCheck re-enumerates the devices and
 * calls OnDeviceDiscoveryEvent once per match with Visible set to true. Start and stop need no
 * work here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Hardware.Usb;
using NurApiDotNet;

namespace SoltaLin.NurApi.Android
{
    class NurDeviceDiscovery_USB : NurDeviceDiscoveryRefCounted
    {
        Context _context;

        // Vendor IDs
        private static readonly int[] SoltaLinVendorIds = {0xE05, 0x4E6 };

        // Product IDs
        private static readonly int[] SoltaLinProductIds = {0x112, 0x911 };

        public NurDeviceDiscovery_USB(Context context)
        {
            _context = context;
            Scheme   = "usb";
        }

        void DiscoverDevicesByVendorId()
        {
            // Devices that have gone since the last check get no event with Visible false from
            // this class.
            foreach (UsbDevice device in GetUSBDevices())
            {
                var args = new NurDeviceDiscoveryEventArgs
                {
                    Uri = new Uri($"usb://{device.VendorId}/{device.DeviceName}?name={device.ProductName} {device.DeviceId}"),
                    Visible = true
                };
                OnDeviceDiscoveryEvent(args);
            }
        }

        public IEnumerable<UsbDevice> GetUSBDevices()
        {
            // Vendor and product are tested separately, so any pairing of a listed vendor with a
            // listed product matches.
            return ((UsbManager) _context.GetSystemService(Context.UsbService)).DeviceList.Values.Where(
                device => SoltaLinVendorIds.Contains(device.VendorId) && SoltaLinProductIds.Contains(device.ProductId));
        }

        public override void PeriodicCheck()
        {
            DiscoverDevicesByVendorId();
        }

        protected override void StartInternal() { }

        protected override void StopInternal() { }
    }
}

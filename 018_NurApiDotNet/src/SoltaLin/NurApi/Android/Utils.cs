using Android.Hardware.Usb;
using System;

namespace SoltaLin.NurApi.Android
{
    static class Utils
    {
        internal static UsbDevice GetUsbDeviceFromUri(Uri uri, UsbManager usbManager)
        {
            // Takes the path before the first '&' without leading slashes. For example, "//a/b&x"
            // becomes "a/b", which matches a device named "/a/b" case-insensitively. Returns null
            // when nothing matches.
            string deviceName = uri.AbsolutePath.Split('&')[0].TrimStart('/');
            var deviceList = usbManager.DeviceList;
            UsbDevice device = null;

            foreach (var d in deviceList.Values)
            {
                if (d.DeviceName.TrimStart('/').Equals(deviceName, StringComparison.OrdinalIgnoreCase))
                {
                    device = d;
                    break;
                }
            }

            return device;
        }
    }
}

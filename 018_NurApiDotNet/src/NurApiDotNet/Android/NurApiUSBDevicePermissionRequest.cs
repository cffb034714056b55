/*
 * Finds the USB device named by a connection URI through the system USB manager and asks for
 * permission to use it, reporting the result through the callback. Support.Init must have run
 * first, since the Android context comes from Support.
 */
using Android.Content;
using Android.Hardware.Usb;
using SoltaLin.NurApi.Android;
using System;

namespace NurApiDotNet.Android
{
    public static class NurApiUSBDevicePermissionRequest
    {
        public static void Request(Uri nurConnectionUri, Action<bool> permissionGrantedCallback)
        {
            var usbManager = (UsbManager)Support.AndroidContext.GetSystemService(Context.UsbService);
            var usbDevice = Utils.GetUsbDeviceFromUri(nurConnectionUri, usbManager);
            var usbPermissionManager = new USBPermissionManager(Support.AndroidContext);

            usbPermissionManager.RequestUsbDevicePermission(usbManager, usbDevice, permissionGrantedCallback);
        }
    }
}

/*
 * Receives the answer to a USB permission request sent under ACTION_USB_PERMISSION and reports the
 * device and a granted flag to a callback.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

namespace SoltaLin.NurApi.Android
{
    class USBDevicePermissionBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Must equal the action of the intent that USBPermissionManager wraps in its
        /// PendingIntent, or results never reach this receiver.
        /// </summary>
        internal const string ACTION_USB_PERMISSION = "SoltaLin.NurApi.Android.USB_PERMISSION";
        private readonly Action<UsbDevice, bool> _onPermissionResult;

        public USBDevicePermissionBroadcastReceiver(Action<UsbDevice, bool> onPermissionResult)
        {
            _onPermissionResult = onPermissionResult;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (ACTION_USB_PERMISSION.Equals(intent.Action))
            {
                UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                // A missing granted extra counts as denied.
                if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                {
                    // A grant with a null device is not reported, while a denial is reported even
                    // when the device is null.
                    if (device != null && _onPermissionResult != null)
                        _onPermissionResult(device, true);
                }
                else
                {
                    _onPermissionResult?.Invoke(device, false);
                }
            }
        }
    }
}

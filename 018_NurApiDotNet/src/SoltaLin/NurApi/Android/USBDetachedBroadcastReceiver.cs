/*
 * A broadcast receiver that passes the UsbDevice from a USB-detached intent to a callback supplied
 * at construction and ignores every other action. The constructor rejects a null callback.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

namespace SoltaLin.NurApi.Android
{
    class USBDetachedBroadcastReceiver : BroadcastReceiver
    {
        private readonly System.Action<UsbDevice> _onDeviceDetached;

        public USBDetachedBroadcastReceiver(System.Action<UsbDevice> onDeviceDetached)
        {
            _onDeviceDetached = onDeviceDetached ?? throw new ArgumentNullException(nameof(onDeviceDetached));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            if (UsbManager.ActionUsbDeviceDetached.Equals(action))
            {
                // The device comes from the ExtraDevice extra of the intent and is passed on
                // without a null check.
                UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                _onDeviceDetached(device);
            }
        }
    }
}

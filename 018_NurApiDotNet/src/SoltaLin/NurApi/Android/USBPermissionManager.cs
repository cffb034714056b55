using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;

namespace SoltaLin.NurApi.Android
{
    /// <summary>
    /// Holds one permission receiver at a time; a new request replaces the stored receiver
    /// reference.
    /// </summary>
    class USBPermissionManager
    {
        private readonly Context _context;
        private USBDevicePermissionBroadcastReceiver _devicePermissionReceiver;

        public USBPermissionManager(Context context)
        {
            _context = context;
        }

        public void RequestUsbDevicePermission(UsbManager usbManager, UsbDevice device, System.Action<bool> callback)
        {
            // create a special callback for the device connection:
            _devicePermissionReceiver = new USBDevicePermissionBroadcastReceiver((dev, granted) =>
            {
                // The callback runs before unregistering, so an exception thrown from it leaves
                // the receiver registered.
                callback(granted);

                // unregister this receiver after using it:
                _context.UnregisterReceiver(_devicePermissionReceiver);
            });

            IntentFilter filter = new IntentFilter(USBDevicePermissionBroadcastReceiver.ACTION_USB_PERMISSION);

            // register the receiver for the single device connection:
            _context.RegisterReceiver(_devicePermissionReceiver, filter);

            // since Android version 12 (Android S) it's required to specify the PendingIntent-Flags:
            PendingIntentFlags flags = 0;
            // On Android 12 and later a PendingIntent must state mutability; Mutable lets the
            // system add the device and granted extras.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                flags = PendingIntentFlags.Mutable;
            // Request code 0 with the same action means repeated requests share one PendingIntent.
            PendingIntent permissionIntent = PendingIntent.GetBroadcast(_context, 0, new Intent(USBDevicePermissionBroadcastReceiver.ACTION_USB_PERMISSION).SetPackage(_context.PackageName), flags);

            // request permission:
            usbManager.RequestPermission(device, permissionIntent);
        }
    }
}

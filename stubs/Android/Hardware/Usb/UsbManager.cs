// Stand-in for Mono.Android's Android.Hardware.Usb.UsbManager: the devices of Android.StandIn.UsbHost. A
// permission request is answered as the setting says (the user taps Allow by default), through the
// PendingIntent's broadcast, as on a phone.
namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        public IDictionary<string, UsbDevice> DeviceList =>
            Android.StandIn.UsbHost.Devices.ToDictionary(d => d.DeviceName, d => d);

        public bool HasPermission(UsbDevice device) => device.PermissionGranted;

        /// <summary>
        /// The broadcast is sent inside this call, answered from UsbHost's setting; on a phone a
        /// dialog shows first and the broadcast comes later, after the user answers.
        /// </summary>
        public void RequestPermission(UsbDevice device, Android.App.PendingIntent pi)
        {
            var granted = device.PermissionGranted || Android.StandIn.UsbHost.UserGrantsPermission;
            device.PermissionGranted = granted;
            var fillIn = new Android.Content.Intent();
            fillIn.PutExtra(ExtraDevice, device);
            fillIn.PutExtra(ExtraPermissionGranted, granted);
            pi.Send(fillIn);
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            if (device == null || !device.Attached)
                return null;
            if (!device.PermissionGranted)
                throw new Java.Lang.SecurityException("User has not given permission to device " + device.DeviceName);
            return new UsbDeviceConnection(device);
        }
    }
}

// Stand-in for Mono.Android's Android.Hardware.Usb.UsbDevice: a device attached to the stand-in phone
// (Android.StandIn.UsbHost), with its interfaces and the stand-in function behind its endpoints.
namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly UsbInterface[] _interfaces;

        internal UsbDevice(int deviceId, string deviceName, int vendorId, int productId, string productName, Android.StandIn.UsbFunction function, UsbInterface[] interfaces)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            ProductName = productName;
            Function = function;
            _interfaces = interfaces;
        }

        public int DeviceId { get; }
        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public string ProductName { get; }
        /// <summary>
        /// Always null in this stub; Android reads the manufacturer name from the device's
        /// descriptors.
        /// </summary>
        public string ManufacturerName => null;
        public string SerialNumber => null;
        public int InterfaceCount => _interfaces.Length;
        public UsbInterface GetInterface(int index) => _interfaces[index];

        internal Android.StandIn.UsbFunction Function { get; }
        internal bool PermissionGranted { get; set; }
        internal bool Attached { get; set; } = true;
    }
}

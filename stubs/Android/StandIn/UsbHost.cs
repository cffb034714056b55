// Stand-in only (no Android type): the USB devices attached to the stand-in phone. None unless the setting
// BELNENOR_USB_DEVICES or a test attaches one. The setting lists "vendorId:productId:product name" entries
// (ids in hex) separated by ';'; each is a CDC ACM device (a comm interface and a data interface with bulk in
// and out). BELNENOR_USB_PERMISSION=deny makes the user refuse permission requests.
using Android.Hardware.Usb;

namespace Android.StandIn
{
    public static class UsbHost
    {
        static readonly List<UsbDevice> s_devices = new List<UsbDevice>();
        static int s_nextId = 1000;

        static UsbHost()
        {
            var setting = Environment.GetEnvironmentVariable("BELNENOR_USB_DEVICES");
            if (!string.IsNullOrWhiteSpace(setting))
            {
                foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = entry.Split(':', 3);
                    Attach(Convert.ToInt32(parts[0], 16), Convert.ToInt32(parts[1], 16), parts.Length > 2 ? parts[2] : "USB device", new UsbFunction(), broadcast: false);
                }
            }
        }

        public static bool UserGrantsPermission { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_USB_PERMISSION") != "deny";

        public static IReadOnlyList<UsbDevice> Devices
        {
            get
            {
                lock (s_devices)
                    return s_devices.ToList();
            }
        }

        /// <summary>A CDC ACM device: interface 0 (comm, interrupt in) and interface 1 (data, bulk in and out).</summary>
        public static UsbInterface[] CdcAcmInterfaces() => new[]
        {
            new UsbInterface(0, UsbClass.Comm, new UsbEndpoint(0x83, UsbAddressing.XferInterrupt)),
            new UsbInterface(1, UsbClass.CdcData, new UsbEndpoint(0x81, UsbAddressing.XferBulk), new UsbEndpoint(0x02, UsbAddressing.XferBulk)),
        };

        /// <summary>Plugs a device in; sends ActionUsbDeviceAttached unless told not to.</summary>
        public static UsbDevice Attach(int vendorId, int productId, string productName, UsbFunction function, UsbInterface[] interfaces = null, bool broadcast = true)
        {
            UsbDevice device;
            lock (s_devices)
            {
                var id = s_nextId++;
                device = new UsbDevice(id, $"/dev/bus/usb/001/{id - 999:D3}", vendorId, productId, productName, function, interfaces ?? CdcAcmInterfaces());
                s_devices.Add(device);
            }
            if (broadcast)
                Broadcast(UsbManager.ActionUsbDeviceAttached, device);
            return device;
        }

        /// <summary>Unplugs a device and sends ActionUsbDeviceDetached.</summary>
        public static void Detach(UsbDevice device)
        {
            lock (s_devices)
                s_devices.Remove(device);
            device.Attached = false;
            Broadcast(UsbManager.ActionUsbDeviceDetached, device);
        }

        public static void Clear()
        {
            lock (s_devices)
                s_devices.Clear();
        }

        static void Broadcast(string action, UsbDevice device)
        {
            var intent = new Android.Content.Intent(action);
            intent.PutExtra(UsbManager.ExtraDevice, device);
            Android.App.Application.Context.SendBroadcast(intent);
        }
    }
}

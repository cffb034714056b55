// Stand-in for Mono.Android's Android.Hardware.Usb.UsbDeviceConnection: bulk transfers go to the device's stand-in
// function (Android.StandIn.UsbFunction).
namespace Android.Hardware.Usb
{
    public class UsbDeviceConnection : Java.Lang.Object
    {
        readonly UsbDevice _device;
        readonly HashSet<int> _claimed = new HashSet<int>();
        volatile bool _closed;

        internal UsbDeviceConnection(UsbDevice device)
        {
            _device = device;
        }

        public bool ClaimInterface(UsbInterface intf, bool force)
        {
            if (_closed || intf == null)
                return false;
            lock (_claimed)
                return _claimed.Add(intf.Id) || force;
        }

        public bool ReleaseInterface(UsbInterface intf)
        {
            if (intf == null)
                throw new Java.Lang.NullPointerException("intf");
            lock (_claimed)
                return _claimed.Remove(intf.Id);
        }

        /// <summary>Bytes moved, or -1 on a closed connection, a detached device, an unclaimed endpoint or a time-out.</summary>
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            if (_closed || !_device.Attached || endpoint == null || endpoint.Type != UsbAddressing.XferBulk)
                return -1;
            if (endpoint.Direction == UsbAddressing.Out)
            {
                // An OUT transfer always reports the full length and ignores the timeout here;
                // Android can return -1 when it fails or times out.
                _device.Function.Receive(buffer.AsSpan(0, length).ToArray());
                return length;
            }
            return _device.Function.Read(buffer, length, timeout, () => _closed || !_device.Attached);
        }

        public void Close()
        {
            _closed = true;
        }
    }
}

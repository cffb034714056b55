// Stand-in only (no Android type): one central's connection as the peripheral sees it.
using Android.Bluetooth;

namespace Android.StandIn
{
    public sealed class GattLink
    {
        readonly BluetoothGatt _gatt;

        internal GattLink(BluetoothGatt gatt)
        {
            _gatt = gatt;
        }

        public string DeviceAddress => _gatt.Device.Address;

        public bool IsConnected => _gatt.IsConnected;

        /// <summary>Sends a notification; false when the central has not enabled them for that characteristic.</summary>
        public bool Notify(Java.Util.UUID characteristic, byte[] value) => _gatt.Notify(characteristic, value);

        /// <summary>The peripheral ends the link (status 19: the remote device closed it).</summary>
        public void Disconnect(GattStatus status = (GattStatus)19) => _gatt.DropLink(status);
    }
}

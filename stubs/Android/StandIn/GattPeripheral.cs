// Stand-in only (no Android type): the GATT server side of a stand-in Bluetooth LE device. A device stand-in
// (a BLE printer, an RFID reader) derives from it, and BluetoothGatt calls it for what the central asks.
using Android.Bluetooth;

namespace Android.StandIn
{
    public abstract class GattPeripheral
    {
        /// <summary>The services the device offers, made anew for each connection.</summary>
        public abstract IEnumerable<BluetoothGattService> CreateServices();

        /// <summary>The largest ATT MTU the device agrees to.</summary>
        public virtual int MaxMtu => 247;

        public virtual bool AcceptConnection() => true;

        public virtual void OnConnected(GattLink link) { }

        public virtual void OnDisconnected(GattLink link) { }

        public virtual GattStatus OnCharacteristicWrite(GattLink link, Java.Util.UUID characteristic, byte[] value, bool withResponse) => GattStatus.Success;

        public virtual byte[] OnCharacteristicRead(GattLink link, Java.Util.UUID characteristic) => null;

        public virtual GattStatus OnDescriptorWrite(GattLink link, Java.Util.UUID characteristic, Java.Util.UUID descriptor, byte[] value) => GattStatus.Success;
    }
}

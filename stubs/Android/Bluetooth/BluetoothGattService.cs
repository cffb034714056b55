// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattService.
namespace Android.Bluetooth
{
    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> _characteristics = new List<BluetoothGattCharacteristic>();

        public BluetoothGattService(Java.Util.UUID uuid, GattServiceType serviceType)
        {
            Uuid = uuid;
            Type = serviceType;
        }

        public Java.Util.UUID Uuid { get; }
        public GattServiceType Type { get; }
        public IList<BluetoothGattCharacteristic> Characteristics => _characteristics;

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            _characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(Java.Util.UUID uuid) => _characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }
}

// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattDescriptor.
namespace Android.Bluetooth
{
    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };
        public static IList<byte> EnableIndicationValue => new byte[] { 0x02, 0x00 };
        public static IList<byte> DisableNotificationValue => new byte[] { 0x00, 0x00 };

        byte[] _value;

        public BluetoothGattDescriptor(Java.Util.UUID uuid, GattDescriptorPermission permissions)
        {
            Uuid = uuid;
            Permissions = permissions;
        }

        public Java.Util.UUID Uuid { get; }
        public GattDescriptorPermission Permissions { get; }
        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            // Stores a copy; Android keeps the caller's array itself.
            _value = value?.ToArray();
            return true;
        }
    }
}

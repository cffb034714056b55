// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattCharacteristic.
namespace Android.Bluetooth
{
    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly List<BluetoothGattDescriptor> _descriptors = new List<BluetoothGattDescriptor>();
        byte[] _value;

        public BluetoothGattCharacteristic(Java.Util.UUID uuid, GattProperty properties, GattPermission permissions)
        {
            Uuid = uuid;
            Properties = properties;
            Permissions = permissions;
            // Default wins here when both write properties are set; Android picks NoResponse
            // whenever WriteNoResponse is set.
            WriteType = properties.HasFlag(GattProperty.WriteNoResponse) && !properties.HasFlag(GattProperty.Write) ? GattWriteType.NoResponse : GattWriteType.Default;
        }

        public Java.Util.UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattPermission Permissions { get; }
        public GattWriteType WriteType { get; set; }
        public BluetoothGattService Service { get; internal set; }
        public IList<BluetoothGattDescriptor> Descriptors => _descriptors;

        internal bool NotificationsEnabled { get; set; }

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            _descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(Java.Util.UUID uuid) => _descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            // Stores a copy; Android keeps the caller's array itself.
            _value = value?.ToArray();
            return true;
        }

        public bool SetValue(string value) => SetValue(System.Text.Encoding.UTF8.GetBytes(value));
    }
}

// Stand-in for Mono.Android's Android.Bluetooth.BluetoothClass: the class of device bits.
namespace Android.Bluetooth
{
    public sealed class BluetoothClass : Java.Lang.Object
    {
        internal BluetoothClass(int classBits)
        {
            Bits = classBits;
        }

        internal int Bits { get; }

        public MajorDeviceClass MajorDeviceClass => (MajorDeviceClass)(Bits & 0x1F00);

        public DeviceClass DeviceClass => (DeviceClass)(Bits & 0x1FFC);
    }
}

// Stand-in for Mono.Android's Android.Bluetooth.GattWriteType.
namespace Android.Bluetooth
{
    public enum GattWriteType
    {
        NoResponse = 1, Default = 2, Signed = 4,
    }
}

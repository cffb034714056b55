// Stand-in for Mono.Android's Android.Bluetooth.GattServiceType.
namespace Android.Bluetooth
{
    public enum GattServiceType
    {
        Primary = 0, Secondary = 1,
    }
}

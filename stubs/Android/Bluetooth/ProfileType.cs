// Stand-in for Mono.Android's Android.Bluetooth.ProfileType.
namespace Android.Bluetooth
{
    public enum ProfileType
    {
        Headset = 1, A2dp = 2, Health = 3, Gatt = 7, GattServer = 8,
    }
}

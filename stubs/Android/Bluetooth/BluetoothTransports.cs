// Stand-in for Mono.Android's Android.Bluetooth.BluetoothTransports.
namespace Android.Bluetooth
{
    public enum BluetoothTransports
    {
        Auto = 0, Bredr = 1, Le = 2,
    }
}

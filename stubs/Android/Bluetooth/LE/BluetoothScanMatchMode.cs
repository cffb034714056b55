// Stand-in for Mono.Android's Android.Bluetooth.LE.BluetoothScanMatchMode.
namespace Android.Bluetooth.LE
{
    public enum BluetoothScanMatchMode
    {
        Aggressive = 1, Sticky = 2,
    }
}

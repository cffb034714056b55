// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanMode.
namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        Opportunistic = -1, LowPower = 0, Balanced = 1, LowLatency = 2,
    }
}

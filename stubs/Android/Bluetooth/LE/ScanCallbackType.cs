// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanCallbackType.
namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1, FirstMatch = 2, MatchLost = 4,
    }
}

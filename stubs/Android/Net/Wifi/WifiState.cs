// Stand-in for Mono.Android's Android.Net.Wifi.WifiState.
namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Disabling = 0, Disabled = 1, Enabling = 2, Enabled = 3, Unknown = 4,
    }
}

// Stand-in for Mono.Android's Android.Net.Wifi.ScanResult.
namespace Android.Net.Wifi
{
    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(string ssid, string bssid)
        {
            Ssid = ssid;
            Bssid = bssid;
        }

        public string Ssid { get; }
        public string Bssid { get; }
    }
}

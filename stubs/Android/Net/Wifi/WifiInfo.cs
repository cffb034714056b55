// Stand-in for Mono.Android's Android.Net.Wifi.WifiInfo: the network the phone has joined (quoted SSID, as Android gives it).
namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object, Android.Net.ITransportInfo
    {
        internal WifiInfo(string ssid, string bssid)
        {
            SSID = ssid;
            BSSID = bssid;
        }

        public string SSID { get; }
        public string BSSID { get; }
    }
}

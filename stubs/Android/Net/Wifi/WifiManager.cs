// Stand-in for Mono.Android's Android.Net.Wifi.WifiManager, over Android.StandIn.NetworkHost.
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public const string WifiStateChangedAction = "android.net.wifi.WIFI_STATE_CHANGED";
        public const string ExtraWifiState = "wifi_state";

        public bool IsWifiEnabled => Android.StandIn.NetworkHost.WifiEnabled;

        public WifiState WifiState => IsWifiEnabled ? WifiState.Enabled : WifiState.Disabled;

        public WifiInfo ConnectionInfo => IsWifiEnabled
            ? new WifiInfo("\"" + Android.StandIn.NetworkHost.Ssid + "\"", Android.StandIn.NetworkHost.Bssid)
            : new WifiInfo("<unknown ssid>", null);

        public IList<ScanResult> ScanResults => IsWifiEnabled
            ? new List<ScanResult> { new ScanResult(Android.StandIn.NetworkHost.Ssid, Android.StandIn.NetworkHost.Bssid) }
            : new List<ScanResult>();

        /// <summary>
        /// The tag is ignored.
        /// </summary>
        public MulticastLock CreateMulticastLock(string tag) => new MulticastLock();

        public sealed class MulticastLock : Java.Lang.Object
        {
            int _count;
            bool _referenceCounted = true;

            public bool IsHeld => _count > 0;

            public void SetReferenceCounted(bool refCounted) => _referenceCounted = refCounted;

            public void Acquire() => _count = _referenceCounted ? _count + 1 : 1;

            public void Release()
            {
                // This throws even when the lock is not reference-counted, where Android throws
                // for an under-locked reference-counted lock only.
                if (_count == 0)
                    throw new Java.Lang.RuntimeException("MulticastLock under-locked");
                _count = _referenceCounted ? _count - 1 : 0;
            }
        }
    }
}

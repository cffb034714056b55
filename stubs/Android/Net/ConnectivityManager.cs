// Stand-in for Mono.Android's Android.Net.ConnectivityManager: a request for Wi-Fi is answered with the joined
// network's capabilities (with its WifiInfo when the callback asked for location info), on the connectivity
// thread, as a phone delivers network callbacks registered without a handler (not on the main thread).
namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        static readonly Lazy<Android.OS.Looper> s_connectivityThread = new Lazy<Android.OS.Looper>(() =>
        {
            var thread = new Android.OS.HandlerThread("ConnectivityThread");
            thread.Start();
            return thread.Looper;
        });

        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback)
        {
            if (!request.Transports.Contains(TransportType.Wifi) || !Android.StandIn.NetworkHost.WifiEnabled)
                return;
            var info = (networkCallback.Flags & 1) != 0
                ? new Android.Net.Wifi.WifiInfo("\"" + Android.StandIn.NetworkHost.Ssid + "\"", Android.StandIn.NetworkHost.Bssid)
                : new Android.Net.Wifi.WifiInfo("<unknown ssid>", null);
            new Android.OS.Handler(s_connectivityThread.Value).Post(() =>
            {
                var network = new Network();
                networkCallback.OnAvailable(network);
                networkCallback.OnCapabilitiesChanged(network, new NetworkCapabilities(TransportType.Wifi, info));
            });
        }

        public void UnregisterNetworkCallback(NetworkCallback networkCallback)
        {
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public NetworkCallback()
            {
            }

            public NetworkCallback(int flags)
            {
                Flags = flags;
            }

            internal int Flags { get; }

            public virtual void OnAvailable(Network network) { }
            public virtual void OnLost(Network network) { }
            public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }
        }
    }
}

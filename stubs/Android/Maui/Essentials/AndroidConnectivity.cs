// Stand-in for MAUI's Android Connectivity: Wi-Fi as Android.StandIn.NetworkHost has it.
using Microsoft.Maui.Networking;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => Android.StandIn.NetworkHost.WifiEnabled ? NetworkAccess.Internet : NetworkAccess.None;

        public IEnumerable<ConnectionProfile> ConnectionProfiles
            => Android.StandIn.NetworkHost.WifiEnabled ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

        /// <summary>
        /// Subscribers are dropped and never called, unlike MAUI's Android Connectivity.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }
}

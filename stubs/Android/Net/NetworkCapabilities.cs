// Stand-in for Mono.Android's Android.Net.NetworkCapabilities.
namespace Android.Net
{
    /// <summary>
    /// Holds one transport, so HasTransport matches only that one.
    /// </summary>
    public class NetworkCapabilities : Java.Lang.Object
    {
        internal NetworkCapabilities(TransportType transport, ITransportInfo transportInfo)
        {
            Transport = transport;
            TransportInfo = transportInfo;
        }

        internal TransportType Transport { get; }

        public ITransportInfo TransportInfo { get; }

        public bool HasTransport(TransportType transportType) => transportType == Transport;
    }
}

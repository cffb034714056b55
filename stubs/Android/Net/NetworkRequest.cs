// Stand-in for Mono.Android's Android.Net.NetworkRequest.
namespace Android.Net
{
    public class NetworkRequest : Java.Lang.Object
    {
        internal List<TransportType> Transports { get; } = new List<TransportType>();

        public class Builder : Java.Lang.Object
        {
            readonly NetworkRequest _request = new NetworkRequest();

            public Builder AddTransportType(TransportType transportType)
            {
                _request.Transports.Add(transportType);
                return this;
            }

            /// <summary>
            /// Build returns the builder's single request, not a fresh copy.
            /// </summary>
            public NetworkRequest Build() => _request;
        }
    }
}

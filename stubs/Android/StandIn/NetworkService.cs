// Stand-in only (no Android type): a service on the stand-in network, as network service discovery finds it.
namespace Android.StandIn
{
    public sealed class NetworkService
    {
        public NetworkService(string name, string type, string host, int port)
        {
            Name = name;
            Type = type;
            Host = host;
            Port = port;
        }

        public string Name { get; }
        public string Type { get; }
        public string Host { get; }
        public int Port { get; }
    }
}

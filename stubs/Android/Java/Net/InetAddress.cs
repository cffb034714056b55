// Stand-in for Mono.Android's Java.Net.InetAddress.
namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        internal InetAddress(string hostName, string hostAddress)
        {
            HostName = hostName;
            HostAddress = hostAddress;
        }

        public string HostName { get; }
        public string HostAddress { get; }

        public static InetAddress GetByName(string host)
        {
            if (System.Net.IPAddress.TryParse(host, out var ip))
                return new InetAddress(host, ip.ToString());
            // An unknown host throws SocketException here, where Java throws UnknownHostException.
            var addresses = System.Net.Dns.GetHostAddresses(host);
            return new InetAddress(host, addresses.FirstOrDefault()?.ToString());
        }

        public override string ToString() => HostName + "/" + HostAddress;
    }
}

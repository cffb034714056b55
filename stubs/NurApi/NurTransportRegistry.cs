// Stand-in for NurApi's core: the transport type for each URI scheme, with the platform parameters it is
// initialised with (on Android, the context).
namespace NurApiDotNet
{
    public static class NurTransportRegistry
    {
        static readonly Dictionary<string, (Type Type, object[] Parameters)> s_transports = new Dictionary<string, (Type, object[])>(StringComparer.OrdinalIgnoreCase)
        {
            ["tcp"] = (typeof(NurSocketTransport), new object[0]),
        };

        public static void Add(string scheme, Type transportType, params object[] platformParameters)
        {
            lock (s_transports)
                s_transports[scheme] = (transportType, platformParameters);
        }

        public static bool Contains(string scheme)
        {
            lock (s_transports)
                return s_transports.ContainsKey(scheme);
        }

        /// <summary>A new, initialised transport for the scheme.</summary>
        public static NurTransport Create(string scheme)
        {
            (Type Type, object[] Parameters) entry;
            lock (s_transports)
            {
                if (!s_transports.TryGetValue(scheme, out entry))
                    throw new NurApiException("No transport for scheme '" + scheme + "'");
            }
            var transport = (NurTransport)Activator.CreateInstance(entry.Type, nonPublic: true);
            transport.Initialize(entry.Parameters);
            return transport;
        }
    }
}

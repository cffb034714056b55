// Stand-in for NurApi's core: the device discoveries the platform support has registered.
namespace NurApiDotNet
{
    public static class NurDeviceDiscoveryRegistry
    {
        static readonly List<NurDeviceDiscoveryRefCounted> s_discoveries = new List<NurDeviceDiscoveryRefCounted>();

        /// <summary>Adds a discovery; a second one of the same type is ignored.</summary>
        public static void Add(NurDeviceDiscoveryRefCounted discovery)
        {
            lock (s_discoveries)
            {
                if (s_discoveries.Any(d => d.GetType() == discovery.GetType()))
                    return;
                s_discoveries.Add(discovery);
            }
        }

        public static IReadOnlyList<NurDeviceDiscoveryRefCounted> Discoveries
        {
            get
            {
                lock (s_discoveries)
                    return s_discoveries.ToList();
            }
        }
    }
}

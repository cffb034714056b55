// Stand-in for NurApi's core: starts and stops the registered discoveries for a listener (all of them, or those
// of one scheme), runs their periodic checks every second while any listener remains, and hands each event to
// the listeners of that scheme.
namespace NurApiDotNet
{
    public static class NurDeviceDiscovery
    {
        const int PeriodMillis = 1000;

        sealed class Listener
        {
            public EventHandler<NurDeviceDiscoveryEventArgs> Handler;
            public List<NurDeviceDiscoveryRefCounted> Discoveries;
        }

        static readonly List<Listener> s_listeners = new List<Listener>();
        static readonly HashSet<NurDeviceDiscoveryRefCounted> s_hooked = new HashSet<NurDeviceDiscoveryRefCounted>();
        static Timer s_timer;

        public static void Start(EventHandler<NurDeviceDiscoveryEventArgs> handler, string scheme = null)
        {
            var discoveries = NurDeviceDiscoveryRegistry.Discoveries.Where(d => scheme == null || d.Scheme == scheme).ToList();
            lock (s_listeners)
            {
                s_listeners.Add(new Listener { Handler = handler, Discoveries = discoveries });
                foreach (var d in discoveries)
                {
                    if (s_hooked.Add(d))
                        d.DeviceDiscoveryEvent += OnDeviceDiscoveryEvent;
                }
                s_timer ??= new Timer(_ => PeriodicCheck(), null, 0, PeriodMillis);
            }
            foreach (var d in discoveries)
                d.Start();
        }

        public static void Stop(EventHandler<NurDeviceDiscoveryEventArgs> handler)
        {
            Listener listener;
            lock (s_listeners)
            {
                listener = s_listeners.FirstOrDefault(l => l.Handler.Equals(handler));
                if (listener == null)
                    return;
                s_listeners.Remove(listener);
                if (s_listeners.Count == 0)
                {
                    s_timer?.Dispose();
                    s_timer = null;
                }
            }
            foreach (var d in listener.Discoveries)
                d.Stop();
        }

        static void PeriodicCheck()
        {
            foreach (var d in NurDeviceDiscoveryRegistry.Discoveries.Where(d => d.IsRunning))
            {
                try
                {
                    d.PeriodicCheck();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"E/NurDeviceDiscovery: {d.GetType().Name} check failed: {ex.Message}");
                }
            }
        }

        static void OnDeviceDiscoveryEvent(object sender, NurDeviceDiscoveryEventArgs args)
        {
            List<Listener> listeners;
            lock (s_listeners)
                listeners = s_listeners.Where(l => l.Discoveries.Contains(sender)).ToList();
            foreach (var l in listeners)
                l.Handler(sender, args);
        }
    }
}

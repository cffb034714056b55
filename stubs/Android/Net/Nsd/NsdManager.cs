// Stand-in for Mono.Android's Android.Net.Nsd.NsdManager: network service discovery over the services that
// Android.StandIn.NetworkHost names (stand-in printers on 127.0.0.1). Listeners hear back on the main looper.
namespace Android.Net.Nsd
{
    public class NsdManager : Java.Lang.Object
    {
        readonly HashSet<IDiscoveryListener> _running = new HashSet<IDiscoveryListener>();

        public interface IDiscoveryListener : Android.Runtime.IJavaObject
        {
            void OnDiscoveryStarted(string serviceType);
            void OnDiscoveryStopped(string serviceType);
            void OnServiceFound(NsdServiceInfo serviceInfo);
            void OnServiceLost(NsdServiceInfo serviceInfo);
            void OnStartDiscoveryFailed(string serviceType, NsdFailure errorCode);
            void OnStopDiscoveryFailed(string serviceType, NsdFailure errorCode);
        }

        public interface IResolveListener : Android.Runtime.IJavaObject
        {
            void OnResolveFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode);
            void OnServiceResolved(NsdServiceInfo serviceInfo);
        }

        static Android.OS.Handler Main => new Android.OS.Handler(Android.OS.Looper.MainLooper);

        static string Normalize(string type) => type.EndsWith(".") ? type : type + ".";

        public void DiscoverServices(string serviceType, NsdProtocol protocolType, IDiscoveryListener listener)
        {
            lock (_running)
            {
                if (!_running.Add(listener))
                    throw new Java.Lang.IllegalArgumentException("listener already in use");
            }
            var type = Normalize(serviceType);
            Main.Post(() =>
            {
                listener.OnDiscoveryStarted(serviceType);
                if (!Android.StandIn.NetworkHost.WifiEnabled)
                    return;
                foreach (var service in Android.StandIn.NetworkHost.Services.Where(s => Normalize(s.Type) == type))
                    listener.OnServiceFound(new NsdServiceInfo { ServiceName = service.Name, ServiceType = type });
            });
        }

        public void StopServiceDiscovery(IDiscoveryListener listener)
        {
            lock (_running)
            {
                if (!_running.Remove(listener))
                    throw new Java.Lang.IllegalArgumentException("listener not registered");
            }
            // This passes null as the service type, where Android passes the type the discovery
            // was started with.
            Main.Post(() => listener.OnDiscoveryStopped(null));
        }

        public void ResolveService(NsdServiceInfo serviceInfo, IResolveListener listener)
        {
            // The service is looked up by name alone, ignoring its type. The same listener may
            // resolve again at once, where Android rejects a listener that is already in use.
            var service = Android.StandIn.NetworkHost.Services.FirstOrDefault(s => s.Name == serviceInfo.ServiceName);
            Main.Post(() =>
            {
                if (service == null)
                {
                    listener.OnResolveFailed(serviceInfo, NsdFailure.Internal);
                    return;
                }
                listener.OnServiceResolved(new NsdServiceInfo
                {
                    ServiceName = service.Name,
                    ServiceType = serviceInfo.ServiceType,
                    Host = new Java.Net.InetAddress(service.Host, service.Host),
                    Port = service.Port,
                });
            });
        }
    }
}

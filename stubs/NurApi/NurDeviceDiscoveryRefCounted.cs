// Stand-in for NurApi's core: the base of a device discovery for one URI scheme. It runs while at least one
// user has started it; NurDeviceDiscovery calls PeriodicCheck while it runs.
namespace NurApiDotNet
{
    public abstract class NurDeviceDiscoveryRefCounted
    {
        readonly object _lock = new object();
        int _refCount;

        public string Scheme { get; protected set; }

        public bool IsRunning
        {
            get
            {
                lock (_lock)
                    return _refCount > 0;
            }
        }

        public event EventHandler<NurDeviceDiscoveryEventArgs> DeviceDiscoveryEvent;

        public void Start()
        {
            lock (_lock)
            {
                if (_refCount++ == 0)
                    StartInternal();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_refCount == 0)
                    return;
                if (--_refCount == 0)
                    StopInternal();
            }
        }

        public abstract void PeriodicCheck();

        protected abstract void StartInternal();

        protected abstract void StopInternal();

        protected void OnDeviceDiscoveryEvent(NurDeviceDiscoveryEventArgs args)
        {
            DeviceDiscoveryEvent?.Invoke(this, args);
        }
    }
}

/*
 * Holds a callback that can be cleared, and Execute and Detach share one lock, so after Detach
 * returns no call is running or will start.
 */
using System;

namespace PE.MonitoringEngine
{
    public class DetachableCallback<T> where T : class
    {
        private readonly object _lockObject = new();
        private volatile Action<T>? _callback = null;

        public DetachableCallback(Action<T> callback)
        {
            _callback = callback;
        }

        public void Detach()
        {
            lock (_lockObject)
            {
                _callback = null;
            }
        }

        public void Execute(T value)
        {
            lock (_lockObject)
            {
                // The callback runs inside the lock, so a slow callback also holds up Detach and
                // other Execute calls.
                _callback?.Invoke(value);
            }
        }
    }
}

// Stand-in only (no Android type): what a stand-in USB device does with bulk transfers. Bytes the phone writes
// are kept (Received) or handed to OnReceive; bytes the device sends (Send) wait for the phone's reads.
namespace Android.StandIn
{
    public class UsbFunction
    {
        readonly Queue<byte> _toHost = new Queue<byte>();
        readonly List<byte[]> _received = new List<byte[]>();

        public IReadOnlyList<byte[]> Received
        {
            get
            {
                lock (_received)
                    return _received.ToList();
            }
        }

        public void Send(byte[] data)
        {
            lock (_toHost)
            {
                foreach (var b in data)
                    _toHost.Enqueue(b);
                Monitor.PulseAll(_toHost);
            }
        }

        protected virtual void OnReceive(byte[] data)
        {
        }

        internal void Receive(byte[] data)
        {
            lock (_received)
                _received.Add(data);
            OnReceive(data);
        }

        internal int Read(byte[] buffer, int length, int timeoutMillis, Func<bool> cancelled)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillis <= 0 ? int.MaxValue / 2 : timeoutMillis);
            lock (_toHost)
            {
                while (_toHost.Count == 0)
                {
                    if (cancelled())
                        return -1;
                    var wait = deadline - DateTime.UtcNow;
                    if (wait <= TimeSpan.Zero)
                        return -1;
                    Monitor.Wait(_toHost, TimeSpan.FromMilliseconds(Math.Min(wait.TotalMilliseconds, 100)));
                }
                var n = 0;
                while (n < length && _toHost.Count > 0)
                    buffer[n++] = _toHost.Dequeue();
                return n;
            }
        }
    }
}

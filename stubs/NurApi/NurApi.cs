// Stand-in for NurApi's core: the reader API. Connect opens the transport that the URI's scheme names and follows
// its state. The reader itself is a plain stand-in: its accessory scans report the tags that
// NurApiDotNet.StandIn.ReaderSettings names, without a protocol on the transport, its trigger is pressed as the
// settings say, and its beep is written to the console.
namespace NurApiDotNet
{
    public class NurApi : IDisposable
    {
        public enum BarcodeReadStatus
        {
            Ok = 0,
            NoRead = 1,
            Cancelled = 2,
            Timeout = 3,
        }

        public enum AccessorySensorSource
        {
            ACC_SENSOR_TRIGGER = 0,
            ACC_SENSOR_TAP = 1,
        }

        public class IOChangeData
        {
            public int source { get; set; }
            public int dir { get; set; }
        }

        public class IOChangeEventArgs : EventArgs
        {
            public IOChangeData data { get; set; }
        }

        readonly object _lock = new object();
        NurTransport _transport;
        CancellationTokenSource _scan;
        Timer _trigger;

        public NurTransportStatus ConnectionStatus => _transport?.GetStatus() ?? NurTransportStatus.Disconnected;

        public Uri ConnectedUri { get; private set; }

        public event EventHandler<NurTransportStatus> ConnectionStatusEvent;
        public event EventHandler<IOChangeEventArgs> IOChangeEvent;
        public event EventHandler<AccBarcodeResult> OnAccBarcodeResult;

        public static byte[] HexStringToBin(string hex)
        {
            var digits = new string(hex.Where(Uri.IsHexDigit).ToArray());
            if (digits.Length % 2 != 0)
                throw new ArgumentException("Odd number of hex digits: " + hex);
            return Convert.FromHexString(digits);
        }

        public static string BinToHexString(byte[] bin, string separator = "")
        {
            return string.Join(separator, bin.Select(b => b.ToString("X2")));
        }

        public void Connect(Uri uri)
        {
            Disconnect();
            var transport = NurTransportRegistry.Create(uri.Scheme);
            transport.TransportStatusChanged += (s, status) =>
            {
                if (s == _transport)
                    ConnectionStatusEvent?.Invoke(this, status);
            };
            lock (_lock)
            {
                _transport = transport;
                ConnectedUri = uri;
            }
            transport.CheckPermissions(uri);
            transport.Connect(uri);
            if (StandIn.ReaderSettings.TriggerMillis > 0)
                _trigger = new Timer(_ => PressTrigger(), null, StandIn.ReaderSettings.TriggerMillis, StandIn.ReaderSettings.TriggerMillis);
        }

        void PressTrigger()
        {
            if (ConnectionStatus != NurTransportStatus.Connected)
                return;
            OnIOChange(AccessorySensorSource.ACC_SENSOR_TRIGGER, 1);
            Thread.Sleep(100);
            OnIOChange(AccessorySensorSource.ACC_SENSOR_TRIGGER, 0);
        }

        public void Disconnect()
        {
            NurTransport transport;
            lock (_lock)
            {
                transport = _transport;
                _scan?.Cancel();
                _trigger?.Dispose();
                _trigger = null;
            }
            if (transport == null)
                return;
            transport.Disconnect();
            lock (_lock)
            {
                if (_transport == transport)
                {
                    _transport = null;
                    ConnectedUri = null;
                }
            }
            transport.Dispose();
        }

        void RequireConnection()
        {
            if (ConnectionStatus != NurTransportStatus.Connected)
                throw new NurApiException("Reader not connected");
        }

        /// <summary>Starts a scan that reports the next tag, or a time-out when there is none.</summary>
        public void AccBarcodeStart(int timeout)
        {
            RequireConnection();
            CancellationTokenSource scan;
            lock (_lock)
            {
                _scan?.Cancel();
                scan = _scan = new CancellationTokenSource();
            }
            var tag = StandIn.ReaderSettings.NextTag();
            var delay = tag != null ? Math.Min(StandIn.ReaderSettings.ScanMillis, timeout) : timeout;
            Task.Delay(delay, scan.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                    return;
                OnAccBarcodeResult?.Invoke(this, tag != null
                    ? new AccBarcodeResult { status = BarcodeReadStatus.Ok, Barcode = tag }
                    : new AccBarcodeResult { status = BarcodeReadStatus.Timeout, Barcode = "" });
            });
        }

        public void AccBarcodeCancel()
        {
            RequireConnection();
            CancellationTokenSource scan;
            lock (_lock)
            {
                scan = _scan;
                _scan = null;
            }
            if (scan == null)
                return;
            scan.Cancel();
            OnAccBarcodeResult?.Invoke(this, new AccBarcodeResult { status = BarcodeReadStatus.Cancelled, Barcode = "" });
        }

        public void AccBeep(int timeMs)
        {
            RequireConnection();
            Console.WriteLine($"I/NurApi: beep {timeMs} ms");
        }

        public void AccImagerAim(bool aimOn)
        {
            // The aimOn argument is ignored in this stub and only the connection is checked,
            // whereas the NurApi library sends a command that switches the accessory imager's
            // aiming light on or off.
            RequireConnection();
        }

        /// <summary>Raised by the reader when its trigger or another sensor changes (dir 1 pressed, 0 released).</summary>
        protected void OnIOChange(AccessorySensorSource source, int dir)
        {
            IOChangeEvent?.Invoke(this, new IOChangeEventArgs { data = new IOChangeData { source = (int)source, dir = dir } });
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}

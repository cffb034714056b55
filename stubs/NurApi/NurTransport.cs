// Stand-in for NurApi's core: the base of every transport. A transport reports its state and the bytes it
// receives; NurApi listens.
namespace NurApiDotNet
{
    public abstract class NurTransport : IDisposable
    {
        volatile NurTransportStatus _status = NurTransportStatus.Disconnected;

        public NurTransportFlags Flags { get; protected set; } = NurTransportFlags.KeepAlive;

        public object[] PlatformParameters { get; private set; }

        public event EventHandler<NurTransportStatus> TransportStatusChanged;
        public event EventHandler<byte[]> TransportDataReceived;
        public event EventHandler<byte[]> TransportDataWritten;
        public event EventHandler<Uri> TransportPermissionRequired;

        /// <summary>Logs to the console when set (verbose and error lines).</summary>
        public static bool VerboseLogging { get; set; }

        public virtual void Initialize(object[] platformParameters)
        {
            PlatformParameters = platformParameters;
        }

        public abstract void Connect(Uri uri);

        public abstract void Disconnect();

        /// <summary>Returns the bytes written, or a negative number on failure.</summary>
        public abstract int WriteData(byte[] buffer, int len);

        /// <summary>Throws NurApiPermissionException when the app may not use the device the URI names.</summary>
        public virtual void CheckPermissions(Uri uri)
        {
        }

        public virtual void Dispose()
        {
            Disconnect();
        }

        public NurTransportStatus GetStatus() => _status;

        protected void OnTransportStatusChanged(NurTransportStatus status)
        {
            _status = status;
            TransportStatusChanged?.Invoke(this, status);
        }

        protected void OnTransportDataReceived(byte[] buffer, int len)
        {
            var copy = new byte[len];
            Buffer.BlockCopy(buffer, 0, copy, 0, len);
            TransportDataReceived?.Invoke(this, copy);
        }

        protected void OnTransportDataWritten(byte[] buffer, int len)
        {
            var copy = new byte[len];
            Buffer.BlockCopy(buffer, 0, copy, 0, len);
            TransportDataWritten?.Invoke(this, copy);
        }

        protected void OnTransportPermissionRequired(Uri uri)
        {
            TransportPermissionRequired?.Invoke(this, uri);
        }

        protected void VLog(Func<string> message)
        {
            if (VerboseLogging)
                Console.WriteLine($"V/{GetType().Name}: {message()}");
        }

        protected void ELog(Func<string> message)
        {
            Console.WriteLine($"E/{GetType().Name}: {message()}");
        }
    }
}

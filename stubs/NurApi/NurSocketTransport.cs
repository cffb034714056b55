// Stand-in for NurApi's core: the TCP transport (tcp://host:port), with a thread that reads what arrives.
using System.Net.Sockets;

namespace NurApiDotNet
{
    public class NurSocketTransport : NurTransport
    {
        TcpClient _client;
        NetworkStream _stream;
        Thread _reader;

        public NurSocketTransport()
        {
        }

        public override void Connect(Uri uri)
        {
            Disconnect();
            OnTransportStatusChanged(NurTransportStatus.Connecting);
            try
            {
                _client = new TcpClient { NoDelay = true };
                _client.Connect(uri.Host, uri.Port);
                _stream = _client.GetStream();
            }
            catch (SocketException ex)
            {
                _client?.Dispose();
                _client = null;
                OnTransportStatusChanged(NurTransportStatus.Disconnected);
                throw new NurApiException("Could not connect to " + uri, ex);
            }
            var stream = _stream;
            _reader = new Thread(() => ReadLoop(stream)) { IsBackground = true, Name = "NurSocketTransport" };
            _reader.Start();
            OnTransportStatusChanged(NurTransportStatus.Connected);
        }

        void ReadLoop(NetworkStream stream)
        {
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    OnTransportDataReceived(buffer, n);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            if (stream == _stream)
                Disconnect();
        }

        public override void Disconnect()
        {
            var client = _client;
            if (client == null)
                return;
            _client = null;
            _stream = null;
            client.Dispose();
            OnTransportStatusChanged(NurTransportStatus.Disconnected);
        }

        public override int WriteData(byte[] buffer, int len)
        {
            var stream = _stream;
            if (stream == null)
                return -1;
            try
            {
                stream.Write(buffer, 0, len);
                return len;
            }
            catch (IOException)
            {
                return -1;
            }
        }
    }
}

// Stand-in for Mono.Android's Android.Bluetooth.BluetoothSocket: an RFCOMM link, carried here over TCP to the
// endpoint that the device's setting names (a stand-in printer on 127.0.0.1); a device without one refuses.
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice _device;
        TcpClient _client;
        Stream _stream;

        internal BluetoothSocket(BluetoothDevice device)
        {
            _device = device;
        }

        public BluetoothDevice RemoteDevice => _device;

        public bool IsConnected => _client?.Connected == true;

        /// <summary>
        /// Null until Connect succeeds here; Android hands out streams from the start, which fail
        /// until the socket connects.
        /// </summary>
        public Stream InputStream => _stream;

        public Stream OutputStream => _stream;

        public void Connect()
        {
            var endpoint = _device.RfcommEndpoint;
            if (!Android.StandIn.BluetoothHost.Enabled || !_device.InRange || string.IsNullOrEmpty(endpoint))
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            var parts = endpoint.Split(':');
            try
            {
                _client = new TcpClient();
                _client.Connect(parts[0], int.Parse(parts[1]));
                _stream = _client.GetStream();
            }
            catch (SocketException ex)
            {
                _client?.Dispose();
                _client = null;
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1", ex);
            }
        }

        public void Close()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _client = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }
}

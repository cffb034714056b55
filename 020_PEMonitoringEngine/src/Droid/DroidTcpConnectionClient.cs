using System;
using System.Net.Sockets;
using PE.MonitoringEngine.Protocol;
using PE.MonitoringEngine.Protocol.PICL;
using static PE.MonitoringEngine.BluetoothProtocolHelper;

namespace PE.MonitoringEngine.Droid
{
    /// <summary>
    /// Droid implementation of ConnectionClient
    /// </summary>
    public class DroidTcpConnectionClient : ConnectionClient
    {
        private TcpConnectionContext _tcpConnectionContext;
        private TcpClient _tcpClient;
        /// <summary>
        /// Connect waits at most this long, then throws a timeout error.
        /// </summary>
        private const int _connectTimeoutSeconds = 10;
        private const int _readChunkSize = 81920;

        // allows for multiple places to attempt to lock same object
        private volatile object _connectionLock = new object();

        public DroidTcpConnectionClient(ConnectionContext connectionContext, bool isPiclEnabled) 
        {
            _tcpConnectionContext = (TcpConnectionContext)connectionContext;
            IsPiclEnabled = isPiclEnabled;
        }
        
        /// <summary>
        /// sessionId is not used over TCP; it exists to match the shared connection contract.
        /// </summary>
        public override void Connect(ushort sessionId = 0, bool showAccessoryPicker = false)
        {
            lock(_connectionLock)
            {
                // disconnect if already connected
                if (_tcpClient != null)
                    Disconnect();

                _tcpClient = new TcpClient();
                _tcpClient.NoDelay = true;
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                // Wait returns false on timeout but leaves the connect running; Connected then
                // decides which error is thrown.
                bool didConnect = _tcpClient.ConnectAsync(_tcpConnectionContext.HostNameOrIpAddress, _tcpConnectionContext.Port).Wait(TimeSpan.FromSeconds(_connectTimeoutSeconds));

                if (!_tcpClient.Connected) // call this just in case this is needed for WiFi connection check
                {
                    if (!didConnect)
                        throw new Exception("Timed out while attempting to connect to printer.");
                    else
                        throw new Exception("Failed to connect to printer.");
                }
            }
        }        

        /// <summary>
        /// Shutdown and close errors are swallowed so the client always ends up null.
        /// </summary>
        public override void Disconnect()
        {
            lock(_connectionLock)
            {
                if (_tcpClient != null)
                {
                    try
                    {
                        _tcpClient.Client.Shutdown(SocketShutdown.Both);
                        _tcpClient.Client.Disconnect(false);
                    }
                    catch
                    {
                        // If the device was unplugged when connection is still open, this will throw an exception; we want to finalize the TCP client and set it to null
                    }
                    finally
                    {
                        try
                        {
                            _tcpClient.Close(); // Close will dispose to clean up
                        }
                        catch
                        {
                            // If the device was unplugged when connection is still open, this will throw an exception; we want to finalize the TCP client and set it to null
                        }
                        _tcpClient = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reconnects on demand. Returns null if there is no link, if nothing arrives within 5 s,
        /// or if the header read throws or the stream closes before the header is complete.
        /// A packet header is read in full before it is parsed; a BMP boot reply, whose length
        /// varies, is taken from one Read call, which may fill its buffer only partly.
        /// </summary>
        public override byte[] Read(bool isBmpBootPacket = false, bool isNewPacketFormat = false, int fileUploadSize = 0)
        {
            if (_tcpClient == null || !_tcpClient.Connected) // if not connected, try to connect (this may happen if reconnection fails when 404/400 is the message
                Connect();

            if (_tcpClient == null || !_tcpClient.Connected)
                return null;
            
            var stream = _tcpClient.GetStream();
            if (!_tcpClient.Client.Poll(5000000, SelectMode.SelectRead)) // wait 5 seconds for data, before peeking
                return null;

            // fileupload packet we have number of bytes already
            // else peek header, read packet, strip/store print header
            int headerByteCount = 0;
            int dataCount;
            // BMP boot replies are 120 bytes in the new format and 20 in the old one; other
            // replies start with a packet header of HeaderLength bytes.
            byte[] headerBytes = new byte[isBmpBootPacket ? (isNewPacketFormat? 120 : 20) : HeaderLength];
            
            // New FW has no header
            if (isNewPacketFormat && !isBmpBootPacket)
            {
                // The new format has no length header, so up to 500 bytes are read and the loop
                // stops once more than 80 have arrived.
                dataCount = 500;
            }
            else if (IsFileUploadPacket && fileUploadSize != 0)
            {
                dataCount = fileUploadSize;
            }
            else
            {
                try
                {
                    int i = 0;
                    do
                    {
                        int n = stream.Read(headerBytes, i, headerBytes.Length - i);
                        if (n == 0)
                            return null;
                        i += n;
                    }
                    while (!isBmpBootPacket && i < headerBytes.Length);
                }
                catch (Exception)
                {
                    return null;
                }
                
                if (isBmpBootPacket)
                    return headerBytes;

                dataCount = ParseHeader(headerBytes);

                headerByteCount = headerBytes.Length;
            }

            if (dataCount <= 0)
                return null;

            // read the rest of the data
            // the buffer grows as data arrives rather than being sized up front from the header
            byte[] dataBytes = new byte[Math.Min(dataCount, _readChunkSize)];
            // We have to read the data in chunks since if we attempt to do whole packet at one time it will not complete
            // stream.read consistently returns less than the data requested. We have  to do this to prevent disconnection
            var dataCountInStream = 0;
            var retryCount = 5;
            while (dataCountInStream < dataCount)
            {
                if (dataCountInStream == dataBytes.Length)
                    Array.Resize(ref dataBytes, (int)Math.Min(dataCount, (long)dataBytes.Length * 2));
                Int32 numBytes = stream.Read(dataBytes, dataCountInStream, dataBytes.Length - dataCountInStream);
                // Up to five zero-byte reads are tolerated; the sixth throws.
                if (numBytes == 0 && (retryCount = retryCount - 1) < 0)
                    throw new Exception("No bytes to read, socket closed by server");
                dataCountInStream += numBytes;
                if (isNewPacketFormat && dataCountInStream > 80) // we return if 80 bytes read as bmp boot response 100 bytes with no header so can't discern
                    break;
            }
            
            // The result is sized by the bytes actually read, which may be fewer than dataCount in
            // the new format.
            var bytestoReturn = new byte[dataCountInStream + headerByteCount];
            if (headerByteCount > 0)
                Buffer.BlockCopy(headerBytes, 0, bytestoReturn, 0, headerByteCount);
            Buffer.BlockCopy(dataBytes, 0, bytestoReturn, headerByteCount, dataCountInStream);
            return bytestoReturn;
        }

        public override void Write(byte[] bytes)
        {
            if (_tcpClient == null || !_tcpClient.Connected) // if not connected, try to connect (this may happen if reconnection fails when 404/400 is the message
                Connect();
            
            if (_tcpClient != null && _tcpClient.Connected)
            {
                var stream = _tcpClient.GetStream();
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Utility function when we need to open a new connection and send a print job, disposing of the connection afterwards.
        /// I.E. WinApp Print and Printer Setup Print functionality
        /// </summary>
        /// <param name="printData"></param>
        /// <returns></returns>
        public override bool SendPrintData(byte[] printData, bool readResult = false)
        {
            bool retValue = true;

            // unclear why field is necessary, but established unified behavior requires it
            var tcpConnectionContext = new TcpConnectionContext(_tcpConnectionContext.HostNameOrIpAddress, 9100);

            var connectionClient = new DroidTcpConnectionClient(tcpConnectionContext, IsPiclEnabled);
            connectionClient.Connect();
            connectionClient.Write(printData);
            if (readResult && connectionClient._tcpClient != null)
            {
                var readBytes = new byte[1];
                NetworkStream stream = connectionClient._tcpClient.GetStream();
                if (stream.Read(readBytes, 0, 1) == 1)
                {
                    retValue = readBytes[0] == 1;
                }
            }

            connectionClient.Disconnect();

            return retValue;
        }
    }
}

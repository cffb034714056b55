/*
 * Drives a Bluetooth RFCOMM link to a printer on Android. Connect opens a socket to the device at
 * the context's MAC address, Write and SendPrintData push bytes to its output stream, and Read
 * pulls one packet from its input stream. When PICL is enabled, each write is preceded by segment
 * headers that carry the session id saved by Connect, and each read first consumes and checks a
 * 10-byte segment header. Connecting, reading and writing each have their own lock, so one thread
 * can block in Read while another writes. Connect must have set the socket before Read, Write or
 * SendPrintData is called, because they use it without a null check.
 */
using System;
using System.IO;
using Android.Bluetooth;
using Java.Util;
using PE.MonitoringEngine.Protocol;
using CymeNia.Logging;
using static PE.MonitoringEngine.BluetoothProtocolHelper;

namespace PE.MonitoringEngine.Droid
{
    /// <summary>
    /// Droid implementation of ConnectionClient
    /// </summary>
    public class DroidBluetoothConnectionClient : ConnectionClient
    {
        /// <summary>
        /// Cast once in the constructor; only its MacAddress is read, in Connect.
        /// </summary>
        private DroidBluetoothConnectionContext _bluetoothConnectionContext;
        private BluetoothSocket _bluetoothSocket;
        /// <summary>
        /// Set by the first PICL Write after a connect and cleared by Disconnect, so the open
        /// segment header goes out once per connection.
        /// </summary>
        private bool _isPiclPortOpen = false;
        /// <summary>
        /// Saved by Connect and stamped into PICL write headers; Read compares it with each
        /// incoming segment header and only warns on a mismatch.
        /// </summary>
        private ushort _sessionId;
        private readonly Android.Content.Context _applicationContext;
        /// <summary>
        /// Upper bound on the first read buffer; larger reads grow from this size by doubling.
        /// </summary>
        private const int _readChunkSize = 81920;

        // allows for multiple places to attempt lock on same object
        private volatile object _writeLock = new object();
        /// <summary>
        /// Read holds _readLock while it waits up to 30 seconds for data, and Write takes only
        /// _writeLock, so a pending read never blocks a write.
        /// </summary>
        private volatile object _readLock = new object();
        private volatile object _connectionLock = new object();

        public DroidBluetoothConnectionClient(Android.Content.Context applicationContext, ConnectionContext connectionContext, bool isPiclEnabled) 
        {
            _applicationContext = applicationContext;
            // The cast throws InvalidCastException for any other context type; the factory's
            // CanCreateClient checks for this same type before construction.
            _bluetoothConnectionContext = (DroidBluetoothConnectionContext)connectionContext;
            IsPiclEnabled = isPiclEnabled;
        }

        public override void Connect(ushort sessionId, bool showAccessoryPicker = false)
        {
            // C# locks are reentrant on one thread, so calling Disconnect, which takes this same
            // lock, from inside here does not deadlock.
            lock(_connectionLock)
            {
                // disconnect if already connected
                if (_bluetoothSocket != null)
                    Disconnect();

                _sessionId = sessionId;

                BluetoothManager manager = _applicationContext.GetSystemService(Android.Content.Context.BluetoothService) as BluetoothManager;
                BluetoothAdapter adapter = manager?.Adapter;

                // With no Bluetooth adapter, Connect returns without error and leaves
                // _bluetoothSocket null.
                if (adapter != null)
                {
                    adapter.StartDiscovery();
                    adapter.CancelDiscovery();
                    BluetoothDevice device = adapter.GetRemoteDevice(_bluetoothConnectionContext.MacAddress);

                    try
                    {
                        // Socket Connect blocks until the link is up or throws, which sends
                        // control to the fallback below.
                        _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                        _bluetoothSocket.Connect();
                    }
                    catch (Exception convertedException)
                    {
                        ProxyLogger.Instance.Error(typeof(DroidBluetoothConnectionClient), convertedException, "Connection error");
                        // Disconnect disposes the half-opened socket, nulls the field and waits
                        // 100 ms before the second attempt.
                        Disconnect();

                        // Use reflection to Create secure Rfcomm socket connected to SPP on printer
                        // Reference: https://stackoverflow.com/questions/13286048/why-bluetoothsocket-connect-throws-java-io-ioexception-read-failed-socket-might
                        var deviceClass = device.Class;
                        // Fallback: looks up createRfcommSocket(int) on the device's Java class
                        // through JNI and calls it with argument 5; an exception from this second
                        // Connect is not caught and reaches the caller.
                        var createRfcommSocket = Android.Runtime.JNIEnv.GetMethodID(deviceClass.Handle, "createRfcommSocket", "(I)Landroid/bluetooth/BluetoothSocket;");
                        var socket = Android.Runtime.JNIEnv.CallObjectMethod(device.Handle, createRfcommSocket, new Android.Runtime.JValue(5));
                        // TransferLocalRef hands the JNI local reference to the managed wrapper,
                        // which then owns it.
                        _bluetoothSocket = Java.Lang.Object.GetObject<BluetoothSocket>(socket, Android.Runtime.JniHandleOwnership.TransferLocalRef);
                        _bluetoothSocket.Connect();
                    }
                }
            }
        }

        public override void Disconnect()
        {
            lock(_connectionLock)
            {
                try
                {
                    // Cleared first so that after a reconnect the first PICL Write sends the open
                    // segment header again.
                    _isPiclPortOpen = false;
                    // Streams and socket are closed only while connected; Dispose below runs
                    // either way.
                    if (_bluetoothSocket?.IsConnected == true)
                    {
                        _bluetoothSocket?.InputStream?.Close();
                        _bluetoothSocket?.OutputStream?.Close();
                        _bluetoothSocket?.Close();
                    }
                    _bluetoothSocket?.Dispose(); // this frees up some internal Android process, otherwise, a second instance will fail to connect

                }
                catch (Exception convertedException)
                {
                    // Errors while closing are logged and swallowed, so the caller still gets a
                    // null socket and the delay below.
                    ProxyLogger.Instance.Error(typeof(DroidBluetoothConnectionClient), convertedException, "Bluetooth disconnect error");
                }
                finally
                {
                    // Nulled even after an error, so the next Connect starts from a new socket.
                    _bluetoothSocket = null;
                } 
            }
            // wait for BT connection "tear down" to complete before allowing new connections
            System.Threading.Tasks.Task.Delay(100).Wait(); 
        }

        /// <summary>
        /// Returns one packet as packet header plus payload, or null on a 30-second data timeout, a
        /// failed header read, or a parsed length of zero or less. The PICL segment header is
        /// consumed but left out of the result. Example with PICL: 10 segment-header bytes are
        /// read, then HeaderLength bytes that parse to a length of 100, then 100 payload bytes; the
        /// result holds HeaderLength + 100 bytes. When IsFileUploadPacket is set and fileUploadSize
        /// is nonzero, no packet header is read and exactly fileUploadSize bytes are returned.
        /// </summary>
        public override byte[] Read(bool isBmpBootPacket = false, bool isNewPacketFormat = false, int fileUploadSize = 0)
        {
            lock(_readLock)
            {
                uint segmentHeaderPacketLength = 0;
                ushort checksumFromSegmentHeader = 0;

                // if PICL enables, read and parse the segment header
                if (IsPiclEnabled)
                {
                    // A timeout here returns null before any packet bytes have been read.
                    byte[] segmentHeaderBytes = ReadUntilAllBytesReceived(10);
                    if (segmentHeaderBytes == null)
                        return null;

                    ParseSegmentHeader(segmentHeaderBytes, out byte headerType, out byte streamId, out ushort sessionId, out segmentHeaderPacketLength, out checksumFromSegmentHeader);

                    // Only logged; the packet is still read and returned.
                    if (_sessionId != sessionId)
                        ProxyLogger.Instance.Warn(typeof(DroidBluetoothConnectionClient), "Mismatching sessions, may be old data");
                }

                // next, read the packet
                var segmentHeaderByteCount = 0;  // starts at 0; set to the header length if the header is read
                byte[] dataToPrepend = null;
                int dataCount;
                // File upload data carries no packet header, so dataToPrepend stays null and
                // nothing is prepended.
                if (IsFileUploadPacket && fileUploadSize != 0)
                {
                    dataCount = fileUploadSize;
                }
                else
                {
                    // A BMP boot reply is taken as exactly 8 bytes and returned as is, with no
                    // length parsing and no checksum check.
                    var headerLength = isBmpBootPacket ? 8 : HeaderLength;
                    dataToPrepend = ReadUntilAllBytesReceived(headerLength);
                    if (dataToPrepend == null)
                        return null;
                    
                    if (isBmpBootPacket)
                        return dataToPrepend;

                    dataCount = ParseHeader(dataToPrepend);

                    // verify header and segment header resptive packet length
                    if (IsPiclEnabled)
                    {
                        // The segment header's length is expected to equal the parsed payload
                        // length plus 20; a mismatch is only logged.
                        if (segmentHeaderPacketLength != dataCount + 20)
                            ProxyLogger.Instance.Warn(typeof(DroidBluetoothConnectionClient), "PICL Packet length does not match Segment Header length");
                    }

                    // The packet header, not the PICL segment header, is what gets prepended to
                    // the result.
                    segmentHeaderByteCount = dataToPrepend.Length;
                }

                // read the final packet
                if (dataCount <= 0)
                    return null;
                // The helper returns a buffer of exactly dataCount bytes, so dataFromDevice.Length
                // equals dataCount here.
                var dataFromDevice = ReadUntilAllBytesReceived(dataCount);
                if (dataFromDevice == null)
                    return null;

                // stitch it all together
                var bytestoReturn = new byte[dataCount + segmentHeaderByteCount];
                if (segmentHeaderByteCount > 0)
                    Buffer.BlockCopy(dataToPrepend, 0, bytestoReturn, 0, segmentHeaderByteCount);
                Buffer.BlockCopy(dataFromDevice, 0, bytestoReturn, segmentHeaderByteCount, dataFromDevice.Length);

                if (IsPiclEnabled)
                {
                    // optional checksum verification
                    ushort calculatedChecksum = CalculateChecksum(bytestoReturn, 0, bytestoReturn.Length, 0);
                    // The checksum covers packet header plus payload; a mismatch is logged and the
                    // bytes are still returned.
                    if (calculatedChecksum != checksumFromSegmentHeader)
                        ProxyLogger.Instance.Warn(typeof(DroidBluetoothConnectionClient), $"Read checksum mismatch! \nSegment header checksum: {checksumFromSegmentHeader} \nCalculated checksum: {calculatedChecksum}");
                }
                return bytestoReturn;
            }
        }

        /// <summary>
        /// With PICL, sends an open segment header on the first write of a connection, then a write
        /// segment header with this payload's length and checksum, then the payload itself; without
        /// PICL the payload is written raw. If OutputStream is null, nothing is written and no
        /// error is raised.
        /// </summary>
        public override void Write(byte[] bytes)
        {
            lock (_writeLock)
            {
                Stream outputStream = _bluetoothSocket.OutputStream;
                
                if (outputStream != null)
                {
                    if (IsPiclEnabled)
                    {
                        // if required, write segment header with PICL Port open
                        if (!_isPiclPortOpen)
                        {
                            var segmentHeader = CreateSegmentHeader(CMD_OPEN, PICL_PORT, _sessionId, 0, 0);
                            outputStream.Write(segmentHeader, 0, segmentHeader.Length);
                            _isPiclPortOpen = true;
                        }

                        // write segment header with data
                        ushort checksum = CalculateChecksum(bytes, 0, bytes.Length, 0);
                        var outgoingSegmentHeader = CreateSegmentHeader(CMD_WRITE, PICL_PORT, _sessionId, (uint)bytes.Length, checksum);
                        outputStream.Write(outgoingSegmentHeader, 0, outgoingSegmentHeader.Length);
                    }
                    
                    outputStream.Write(bytes, 0, bytes.Length);
                }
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
            // Sends a whole print job over the existing socket on the print port with session id
            // 0: open, a write header with length and checksum, the data, then close. Returns true
            // once written and false when OutputStream is null. It shares _writeLock with Write,
            // so the two never interleave.
            lock (_writeLock)
            {
                Stream outputStream = _bluetoothSocket.OutputStream;
                
                if (outputStream != null)
                {
                    if (IsPiclEnabled)
                    {
                        // we can write Document open without a session open if it's BMP Print
                        var sequence = CreateSegmentHeader(CMD_OPEN, PRINT_PORT, 0, 0, 0);
                        outputStream.Write(sequence, 0, sequence.Length);

                        // write print data, no header supplied so no checksum verification
                        ushort checksum = CalculateChecksum(printData, 0, printData.Length, 0);
                        var nextSequence = CreateSegmentHeader(CMD_WRITE, PRINT_PORT, 0, (uint)printData.Length, checksum);
                        outputStream.Write(nextSequence, 0, nextSequence.Length);
                    }

                    outputStream.Write(printData, 0, printData.Length);
                    
                    if (IsPiclEnabled)
                    {
                        // write Document close
                        var sequenceTerm = CreateSegmentHeader(CMD_CLOSE, PRINT_PORT, 0, 0, 0);
                        outputStream.Write(sequenceTerm, 0, sequenceTerm.Length);
                    }

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Blocks until exactly length bytes have arrived and returns a buffer of that exact size.
        /// Each wait for data polls every 200 ms and returns null after 30 s, but the timer
        /// restarts for every chunk, so a slow, steady stream can take longer in total. A read that
        /// yields no bytes throws.
        /// </summary>
        private byte[] ReadUntilAllBytesReceived(int length)
        {
            var stream = _bluetoothSocket.InputStream;
            // the buffer grows as data arrives rather than being sized up front from the header
            byte[] buffer = new byte[Math.Min(length, _readChunkSize)];

            int byteCount = 0;
            

            while (byteCount < length)
            {
                DateTime dtStart = DateTime.Now;
                while (!stream.IsDataAvailable())
                {
                    if ((DateTime.Now - dtStart).TotalSeconds >= 30)
                        return null;
                    System.Threading.Thread.Sleep(200);
                }

                // The buffer doubles, capped at length: for 200000 bytes it goes 81920, 163840,
                // 200000. The long cast stops the doubling from overflowing int.
                if (byteCount == buffer.Length)
                    Array.Resize(ref buffer, (int)Math.Min(length, (long)buffer.Length * 2));

                // Only the free space is requested, so the total read never exceeds length.
                int readCount = buffer.Length - byteCount;
                int numBytes = stream.Read(buffer, byteCount, readCount);

                if (numBytes < 1)
                    throw new Exception("Input stream read error");
                
                byteCount += numBytes;
            }
            return buffer;
        }
    }
}

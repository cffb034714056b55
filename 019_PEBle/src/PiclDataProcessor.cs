/*
 * Reassembles PICL packets from BLE writes of any size: PushData appends each chunk to an internal
 * memory stream, and GetNextPiclPacket returns one whole packet when enough bytes are buffered, or
 * null when more are needed, keeping any bytes after the packet for the next call. It recognises
 * LZ4-compressed packets, uncompressed packets framed by a 16-byte identifier and a length, and
 * raw upload data, and records which in HeaderType. Because one push can hold more than one
 * packet, GetNextPiclPacket has to be called again until it returns null.
 */
using System;
using System.IO;
using System.Linq;
using PE.MonitoringEngine;

namespace PE.Ble
{
    // This class provides logic to reassemble delivered BLE data packets into PICL Packets
    // When we receive data via the Android BLE write callback, any amount of data could
    // be handed to the callback, we can't assume that one callback = one PICL packet.
    public class PiclDataProcessor
    {
        /// <summary>
        /// The stream always holds only unconsumed bytes starting at position 0, and every
        /// successful extraction rewrites it with the leftover tail.
        /// </summary>
        readonly MemoryStream _inputStream = new MemoryStream();
        byte[] _piclHeader = new byte[20];
        byte[] _piclGuid = new byte[16];

        public enum PICLType
        {
            None, Compact, Full, Upload, UploadData
        }

        public PICLType HeaderType { get; set; }

        /// <summary>
        /// True while an uncompressed header has been parsed but its payload has not fully arrived,
        /// so the next call skips re-reading the header.
        /// </summary>
        private bool _foundTheHeader;
        private int _payloadLength;

        public void PushData(byte[] data)
        {
            // Seeking to the end is needed because reads in GetNextPiclPacket leave the position
            // inside the buffer.
            _inputStream.Seek(0, SeekOrigin.End);
            _inputStream.Write(data);
        }

        byte[] _temporaryBuffer;
        public byte[] GetNextPiclPacket(out string rejectReason)
        {
            byte[] piclBytes = null;
            rejectReason = null;
            if (!_foundTheHeader)
            {
                // Once HeaderType is Upload or UploadData, every nonempty buffer is returned whole
                // as raw upload data without any header parsing; this method does not leave that
                // mode itself, and only the public HeaderType setter can.
                if (_inputStream.Length > 0 &&
                    (HeaderType == PICLType.Upload || HeaderType == PICLType.UploadData))
                {
                    HeaderType = PICLType.UploadData;
                    piclBytes = new byte[_inputStream.Length];
                    _inputStream.Seek(0, SeekOrigin.Begin);
                    _inputStream.Read(piclBytes, 0, (int)_inputStream.Length);
                   
                    _inputStream.Position = 0;
                    _inputStream.SetLength(0);
                    return piclBytes;
                }
                
                if (_inputStream.Length < _piclHeader.Length)
                {
                    return null;
                }
                _inputStream.Seek(0, SeekOrigin.Begin);
                _inputStream.Read(_piclHeader, 0, _piclHeader.Length);
                // Header bytes 143 and 153 select the compressed layout: a total length Int32 at
                // offset 2, a decompressed length Int32 at offset 6, and compressed data from
                // offset 10. totalLength counts the 4-byte decompressed length plus the compressed
                // bytes, so the packet spans totalLength + 6 bytes.
                if (_piclHeader[0] == 143 &&
                    _piclHeader[1] == 153)
                {
                    var totalLength = BitConverter.ToInt32(_piclHeader, 2);
                    _payloadLength = BitConverter.ToInt32(_piclHeader, 6);
                    // an LZ4 block never expands to more than 255 times its compressed size
                    if (totalLength <= 4 || totalLength > int.MaxValue - 6 ||
                        _payloadLength < _piclGuid.Length ||
                        _payloadLength > (long)(totalLength - 4) * 255)
                    {
                        // The buffer is cleared before throwing so that the bad bytes are not
                        // parsed again on the next call.
                        _inputStream.SetLength(0);
                        throw new Exception("Invalid compressed packet length");
                    }
                    // Example: totalLength 104 means 100 compressed bytes at offsets 10 to 109, so
                    // 110 bytes must be buffered, and the decompressed length may range from 16 to
                    // 25500.
                    if (_inputStream.Length < (long)totalLength + 6)
                    {
                        return null;
                    }

                    totalLength -= 4;
                    var compressedPayload = new byte[totalLength];
                    _inputStream.Seek(10, SeekOrigin.Begin);
                    _inputStream.Read(compressedPayload, 0, totalLength);
                    piclBytes = new byte[_payloadLength];
                    LZ4ps.LZ4Codec.Decode32(compressedPayload, 0, totalLength, piclBytes, 0, _payloadLength, true);
                    // The first 16 decompressed bytes are kept as the packet GUID; this path
                    // leaves _foundTheHeader false and sets HeaderType to None.
                    Buffer.BlockCopy(piclBytes, 0, _piclGuid, 0, _piclGuid.Length);
                    HeaderType = PICLType.None;
                    // Bytes received after a compressed packet are kept for the next call.
                    var remainingCompressedLength = (int)(_inputStream.Length - _inputStream.Position);
                    var remainingCompressedData = new byte[remainingCompressedLength];
                    _inputStream.Read(remainingCompressedData, 0, remainingCompressedLength);
                    _inputStream.Position = 0;
                    _inputStream.SetLength(0);
                    _inputStream.Write(remainingCompressedData, 0, remainingCompressedLength);
                    return piclBytes;
                }
                // The uncompressed layout is a 16-byte GUID, then the payload length as an Int32
                // at offset 16, then the payload; the upper limit keeps 20 + length from
                // overflowing int.
                _payloadLength = BitConverter.ToInt32(_piclHeader, 16);
                if (_payloadLength < 0 || _payloadLength > int.MaxValue - _piclHeader.Length)
                {
                    _inputStream.SetLength(0);
                    throw new Exception("Invalid packet length");
                }
                Buffer.BlockCopy(_piclHeader, 0, _piclGuid, 0, _piclGuid.Length);
                if (_piclGuid.SequenceEqual(CompactPacketIdentiferGUID.JSONIdentifierGUID))
                {
                    HeaderType = PICLType.Compact;
                }
                else if (_piclGuid.SequenceEqual(PacketIdentiferGUID.JSONIdentifierGUID))
                {
                    HeaderType = PICLType.Full;
                }
                else if (_piclGuid.SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID))
                {
                    HeaderType = PICLType.Upload;
                }
                else
                {
                    _inputStream.SetLength(0);
                    throw new Exception("Unknown packet identifier");
                }
                _foundTheHeader = true;
            }

            // Example: a 100-byte payload needs 120 buffered bytes; with 150 bytes buffered, the
            // packet is the first 120 and 30 bytes are carried over.
            var totalPiclLength = _piclHeader.Length + _payloadLength;
            if (_inputStream.Length < totalPiclLength)
            {
                // Returning here keeps _foundTheHeader true, so the parsed header and length are
                // reused when more data arrives.
                return null;
            }

            if (piclBytes == null)
            {
                piclBytes = new byte[totalPiclLength];
                Array.Copy(_piclHeader, piclBytes, _piclHeader.Length);

                if (_payloadLength > 0)
                {
                    _inputStream.Seek(_piclHeader.Length, SeekOrigin.Begin);
                    _inputStream.Read(piclBytes, _piclHeader.Length, _payloadLength);
                }
            }

            _foundTheHeader = false;

            // Preserve data beyond the designated PICL packet (if any)
            var remainingDataLength = (int)(_inputStream.Length - _inputStream.Position);
            // The stream position is just past the packet here (after the payload read, or after
            // the header when the payload is empty), so the remainder is the carried-over tail;
            // _temporaryBuffer only grows and is reused.
            if (_temporaryBuffer == null || _temporaryBuffer.Length < remainingDataLength)
            {
                _temporaryBuffer = new byte[remainingDataLength];
            }
            if (remainingDataLength > 0)
            {
                _inputStream.Read(_temporaryBuffer, 0, remainingDataLength);
            }
            _inputStream.Position = 0;
            _inputStream.SetLength(0);
            if (remainingDataLength > 0)
            {
                _inputStream.Write(_temporaryBuffer, 0, remainingDataLength);
            }
            // rejectReason stays null on every other return, including compressed and upload
            // packets, and is set to empty only here.
            rejectReason = string.Empty;

            return piclBytes;
        }
    }
}

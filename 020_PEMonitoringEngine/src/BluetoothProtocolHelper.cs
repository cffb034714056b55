/*
 * Builds and reads the 10-byte segment header that frames Bluetooth traffic, keeps a running
 * additive checksum, and hands out session numbers. Session numbers come from a counter held per
 * instance under a lock, while the header and checksum helpers are static and keep no state.
 */
using System;
using CymeNia.Common.Framework;
using PE.MonitoringEngine.Protocol;

namespace PE.MonitoringEngine
{
  public class BluetoothProtocolHelper
  {
    object _sessionIdLock = new object();
    ushort _sessionId = 0;
    /// <summary>
    /// The lock gives concurrent callers distinct values. The counter starts at 0, so the first
    /// call returns 1, and after 999 it wraps back to 1; it never returns 0.
    /// </summary>
    public ushort GetNextSessionId()
    {
      lock (_sessionIdLock)
      {
        _sessionId++;
        if (_sessionId >= 1000) { _sessionId = 1; }
        return _sessionId;
      }
    }

    public const byte CMD_OPEN = 0x00;
    public const byte CMD_CLOSE = 0x01;
    public const byte CMD_WRITE = 0x02;
    public const byte PRINT_PORT = 0x01;
    public const byte PICL_PORT = 0x02;

    /// <summary>
    /// Every multi-byte field is little-endian: session 0x0102 becomes bytes 0x02, 0x01 at offsets
    /// 2 and 3, and the length fills offsets 4 to 7.
    /// </summary>
    public static byte[] CreateSegmentHeader(byte command, byte port, UInt16 session, UInt32 length, UInt16 checksum)
    {
      var packet = new byte[10];
      packet[0] = command;
      packet[1] = port;
      packet[2] = (byte)(session & 0xFF);
      packet[3] = (byte)((session >> 8) & 0xFF);
      packet[4] = (byte)(length & 0xFF);
      packet[5] = (byte)((length >> 8) & 0xFF);
      packet[6] = (byte)((length >> 16) & 0xFF);
      packet[7] = (byte)((length >> 24) & 0xFF);
      packet[8] = (byte)(checksum & 0xFF);
      packet[9] = (byte)((checksum >> 8) & 0xFF);
      return packet;
    }

    public static void ParseSegmentHeader(byte[] header,
      out byte command, out byte port, out UInt16 session, out UInt32 length, out UInt16 checksum)
    {
      if (header.Length != 10) { throw new ArgumentException("Header must be 10 bytes"); }
      command = header[0];
      port = header[1];
      // BitConverter reads in host byte order, which matches the little-endian layout
      // CreateSegmentHeader writes when the host is little-endian.
      session = BitConverter.ToUInt16(header, 2);
      length = BitConverter.ToUInt32(header, 4);
      checksum = BitConverter.ToUInt16(header, 8);
    }

    /// <summary>
    /// Passing an earlier result in as checksum lets data be summed in pieces. In the default
    /// unchecked context the 16-bit sum wraps, so 0xFFFF plus a byte of 2 gives 1.
    /// </summary>
    public static UInt16 CalculateChecksum(byte[] data, int offset, int length, UInt16 checksum)
    {
      for (int i = 0; i < length; ++i)
      {
        var b = data[offset + i];
        checksum += b;
      }
      return (ushort)(checksum % 65536);
    }
  }
}

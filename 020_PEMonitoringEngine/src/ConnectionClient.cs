/*
 * Abstract base for printer connections that also decodes incoming packet headers in two formats.
 * When IsPiclEnabled, which derived classes set, the header is a 20-byte GUID-plus-size prefix,
 * the same layout JSONPICLFileObject.ExportDataFileTransfer writes. Otherwise the header uses the
 * 7-byte form, which is checked against a fixed error header. ParseHeader returns a size read from
 * the header and, in PICL mode, records whether the packet is a file transfer.
 */
using System.Linq;
using CymeNia.Common.Framework;

namespace PE.MonitoringEngine
{
  public abstract class ConnectionClient
  {
    public bool IsPiclEnabled { get; protected set; }
    public bool IsFileUploadPacket { get; set; }

    private static readonly byte[] BPS_ERROR_HEADER = new byte[] { 0xff, 0x1b, 0x1C, 0x2A, 0x2B, 0xFF, 0x01 };

    public abstract void Connect(ushort sessionId, bool showAccessoryPicker = false);

    /// <summary>
    /// In PICL mode bytes 0 to 15 hold the GUID and bytes 16 to 19 a 32-bit size in host byte
    /// order, so header must hold at least 20 bytes or BlockCopy throws.
    /// </summary>
    public int ParseHeader(byte[] header)
    {
      if (IsPiclEnabled) {
        byte[] guidBuffer = new byte[16];
        byte[] payloadBuffer = new byte[4];

        System.Buffer.BlockCopy(header, 0, guidBuffer, 0, guidBuffer.Length);
        System.Buffer.BlockCopy(header, guidBuffer.Length, payloadBuffer, 0, payloadBuffer.Length);

        if (guidBuffer.SequenceEqual(PacketIdentiferGUID.JSONIdentifierGUID)) {
          var jsonNumberResponse = System.BitConverter.ToInt32(payloadBuffer, 0);

          // JSON packets declaring fewer than 160 bytes are rejected, while file-transfer packets
          // have no minimum.
          if (jsonNumberResponse < 160) {
            throw new System.Exception("Packet too small");
          }
          IsFileUploadPacket = false;

          return jsonNumberResponse;
        }
        else if (guidBuffer.SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID)) {
          IsFileUploadPacket = true;
          return System.BitConverter.ToInt32(payloadBuffer, 0);
        }
        else {
          throw new System.Exception("Unknown packet identifier");
        }
      }
      else {
        // An error header yields 0. Otherwise the result is byte 1 minus the 7-byte header length,
        // so 0x20 (32) gives 25.
        if (IsErrorHeader(header)) {
          return 0;
        }
        return header[1] - HeaderLength;
      }
    }

    public abstract void Disconnect();
    public abstract byte[] Read(bool isBMPBootPacket = false, bool isNewPacketFormat = false, int fileUploadSize = 0);
    public abstract void Write(byte[] bytes);
    public abstract bool SendPrintData(byte[] printData, bool readResult = false);

    /// <summary>
    /// 20 covers the 16-byte GUID plus the 4-byte size, and the non-PICL length is that of the
    /// 7-byte error header.
    /// </summary>
    public int HeaderLength => IsPiclEnabled ? 20 : BPS_ERROR_HEADER.Length;

    // This method is required to representing checking if the first 7 bytes represent an error header
    // in the original BPS protocol the error response header was represented as such
    // header[0] == 0xFF && header[1] == 0x1b && header[2] == 0x1C  && header[3] == 0x2A && header[4] == 0x2B && header[5] == 0xFF && header[6] == 0x01
    private static bool IsErrorHeader(byte[] data)
    {
      var compareData = BPS_ERROR_HEADER;
      var length = compareData.Length;

      // Data shorter than 7 bytes cannot match, and longer data is compared on its first 7 bytes
      // only.
      if (data.Length < length)
      {
        return false;
      }
      else
      {
        for (int i = 0; i < length; ++i)
        {
          if (data[i] != compareData[i])
            return false;
        }
        return true;
      }
    }
  }
}

/*
 * Static helpers that write text and little-endian integers to a stream, patch a four-byte value
 * at an earlier offset, and copy bytes out of a stream from a given position. WriteLongAtPos and
 * Read both put the stream back at the position it had before the call, so they can be used
 * between sequential writes without disturbing them.
 */
using System;
using System.IO;

namespace CymeNia.Printing
{
    internal static class StreamUtility
    {
        internal static void WriteString(Stream destStream, string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                // Convert.ToByte throws OverflowException for a character above 255, so only
                // single-byte characters can be written.
                byte b = Convert.ToByte(str[i]);
                destStream.WriteByte(b);
            }
        }

        internal static void WriteShort(Stream destStream, short val)
        {
            var b = (byte)val;
            destStream.WriteByte(b);

            b = (byte)(val >> 8);
            b &= 0xFF;
            destStream.WriteByte(b);
        }

        /// <summary>
        /// Only the low 32 bits of val are written, least significant byte first: 0x0102030405
        /// writes 05 04 03 02.
        /// </summary>
        internal static void WriteLong(Stream destStream, long val)
        {
            var b = (byte)val;
            destStream.WriteByte(b);

            b = (byte)(val >> 8);
            b &= 0xFF;
            destStream.WriteByte(b);

            b = (byte)(val >> 16);
            b &= 0xFF;
            destStream.WriteByte(b);

            b = (byte)(val >> 24);
            b &= 0xFF;
            destStream.WriteByte(b);
        }

        internal static void WriteLongAtPos(Stream destStream, long val, long pos)
        {
            // Save the current position
            long currentPos = destStream.Position;

            // Move to the specified position
            destStream.Seek(pos, SeekOrigin.Begin);

            // Write the value at the specified spot
            WriteLong(destStream, val);

            // Restore the posoition to what it was
            destStream.Seek(currentPos, SeekOrigin.Begin);
        }

        internal static void Read(
            Stream srcStream,
            long srcStreamPos,
            byte[] destBuffer,
            int offset,
            int bytesToRead)
        {
            long pos = srcStream.Position;
            srcStream.Position = srcStreamPos;
            srcStream.Read(destBuffer, offset, bytesToRead);
            srcStream.Position = pos;
        }
    }

}

using System;
using System.Collections.Generic;
using System.IO;

namespace CymeNia.Printing
{
    internal static class BitmapUtility
    {
        /// <summary>
        /// Builds a 1-bit BMP with a 14-byte file header, a 40-byte info header and an 8-byte
        /// palette, so the pixels start at offset 62. The stream must hold rows already padded to 4
        /// bytes.
        /// </summary>
        internal static byte[] CreateMonoBitmap(Stream bmpImageData, int bmpWidth, int bmpHeight)
        {
            byte[] bmih = CreateMonoBitmapInfoHeader(bmpImageData, bmpWidth, bmpHeight);
            byte[] colorPalette = CreateMonoColorPalette();
            byte[] bfh = CreateBitmapFileHeader(bmih, colorPalette, bmpImageData);
            byte[] bmp = new byte[bfh.Length + bmih.Length + colorPalette.Length + bmpImageData.Length];
            int offset = 0;

            bfh.CopyTo(bmp, offset);
            offset += bfh.Length;

            bmih.CopyTo(bmp, offset);
            offset += bmih.Length;

            colorPalette.CopyTo(bmp, offset);
            offset += colorPalette.Length;

            // Reads from position 0 whatever the current stream position is, and then puts the
            // position back.
            StreamUtility.Read(bmpImageData, 0, bmp, offset, (int)bmpImageData.Length);

            return bmp;
        }

        private static byte[] CreateMonoBitmapInfoHeader(Stream bmpImageData, int bmpWidth, int bmpHeight)
        {
            byte[] bmih = new byte[40];
            int index = 0;

            WriteInt(bmih, index, 40); // struct size
            index += 4;                // 4

            WriteInt(bmih, index, bmpWidth); // width
            index += 4;                // 8

            // A negative height makes the first row in the stream the top row of the image.
            WriteInt(bmih, index, -bmpHeight);  // height ( minus means top first bytes)
            index += 4;                // 12

            WriteShort(bmih, index, 1); // planes 
            index += 2;                // 14

            WriteShort(bmih, index, 1); // bitcount 0x001
            index += 2;                // 16

            WriteInt(bmih, index, 0);   // compression fmt
            index += 4;                // 20

            WriteInt(bmih, index, (int)bmpImageData.Length);   // sizeimage
            index += 4;                // 24

            WriteInt(bmih, index, 0);   // xformtoMeter
            index += 4;                // 28

            WriteInt(bmih, index, 0);   // yformtoMeter
            index += 4;                // 32

            WriteInt(bmih, index, 0);   // cUsed 
            index += 4;                // 36

            WriteInt(bmih, index, 0);   // cImportant

            return bmih;
        }

        private static byte[] CreateMonoColorPalette()
        {
            byte[] colorPalette = new byte[8];

            // black
            WriteInt(colorPalette, 0, 0);

            // white
            WriteInt(colorPalette, 4, 0x00ffffff);

            return colorPalette;
        }

        private static byte[] CreateBitmapFileHeader(byte[] bmih, byte[] colorPalette, Stream bmpImageData)
        {
            byte[] bfh = new byte[14];
            int index = 0;

            // BM
            WriteShort(bfh, 0, 0x4d42);
            index += 2;

            // file size
            WriteInt(bfh, index, bfh.Length + bmih.Length + colorPalette.Length +
                    (int)bmpImageData.Length);
            index += 4;

            // reserved1
            WriteShort(bfh, index, 0);
            index += 2;

            // reserved2
            WriteShort(bfh, index, 0);
            index += 2;

            // offset to bits
            WriteInt(bfh, index, bfh.Length + bmih.Length + colorPalette.Length);

            return bfh;
        }

        /// <summary>
        /// Write a 16 bit short value into the buffer at the specified offset.
        /// </summary>
        /// <param name="buffer">Buffer to receive the integer.</param>
        /// <param name="offset">Offset of the integer.</param>
        /// <param name="val">Value to be written.</param>
        internal static void WriteShort(
            byte[] buffer,
            int offset,
            short val)
        {
            buffer[offset] = (byte)val;
            buffer[offset + 1] = (byte)(val >> 8);
        }

        /// <summary>
        /// Write a 32 bit integer value into the buffer at the specified offset.
        /// </summary>
        /// <param name="buffer">Buffer to receive the integer.</param>
        /// <param name="offset">Offset of the integer.</param>
        /// <param name="val">Value to be written.</param>
        internal static void WriteInt(
            byte[] buffer,
            int offset,
            int val)
        {
            buffer[offset] = (byte)val;
            buffer[offset + 1] = (byte)(val >> 8);
            buffer[offset + 2] = (byte)(val >> 16);
            buffer[offset + 3] = (byte)(val >> 24);
        }
    }
}

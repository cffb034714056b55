/*
 * Builds the byte sequences of the printer's command set and writes each one straight to the
 * stream it is given. Most commands are the STX byte 0x02 and a letter; the K commands add a zero
 * byte and a subcode. The cursor moves, dot rows, RLE rows and line repeats carry no STX prefix.
 * Numeric fields are either raw bytes or ASCII decimal text laid out by ConvertNum, which sets the
 * field width, sign and digit order. No method keeps state, so the order of commands on the stream
 * is set entirely by the callers.
 */
using System;
using System.IO;
using System.Linq;
using CymeNia.Common;

namespace CymeNia.Printing
{
    /// <summary>
    /// The VglStxCommands class contains all the STX command/subcommands applicable
    /// to the TORVOVO PRINTER GRAPHIC LANGUAGE.
    /// </summary>
    internal static class VglStxCommands
    {
        /// <summary>
        /// Emits STX K 0x00 0x0A, then the name one byte per character, then a carriage return; an
        /// empty name writes nothing at all.
        /// </summary>
        public static void SendPrintJobName(Stream destStream, string printJobName)
        {
            if (printJobName.Length > 0)
            {
                // Print job name
                byte[] bytes = new byte[4];
                bytes[0] = 0x02;
                bytes[1] = (byte)'K';
                bytes[2] = 0x00;
                bytes[3] = 0x0a;
                destStream.Write(bytes, 0, bytes.Length);

                // Print job name
                int printJobNameLen = printJobName.Length;

                for (int i = 0; i < printJobNameLen; i++)
                {
                    // The cast keeps only the low 8 bits, so a character above 255 is sent as its
                    // low byte.
                    byte c = (byte)printJobName[i];
                    destStream.WriteByte(c);
                }

                byte closePrintJobNameB = 0x0d;
                destStream.WriteByte(closePrintJobNameB);
            }
        }

        /// <summary>
        /// Same framing as SendPrintJobName but with subcode 0x09 and the text cut to its first 10
        /// characters, so "ABCDEFGHIJKL" sends "ABCDEFGHIJ".
        /// </summary>
        public static void SendLabelPartName(Stream destStream, string labelPartName)
        {
            if (labelPartName.Length > 0)
            {
                // Print job name
                byte[] bytes = new byte[4];
                bytes[0] = 0x02;
                bytes[1] = (byte)'K';
                bytes[2] = 0x00;
                bytes[3] = 0x09;
                destStream.Write(bytes, 0, bytes.Length);

                // Print job name - up to 10 characters
                int printJobNameLen = Math.Min(labelPartName.Length, 10);

                for (int i = 0; i < printJobNameLen; i++)
                {
                    byte c = (byte)labelPartName[i];
                    destStream.WriteByte(c);
                }

                byte closePrintJobNameB = 0x0d;
                destStream.WriteByte(closePrintJobNameB);
            }
        }

        /// <summary>
        /// Subcode 0x0C followed by width and height, each as exactly four ASCII digits, most
        /// significant first with leading zeros: 812 by 1218 sends "0812" then "1218". A value
        /// above 9999 keeps only its last four digits, so 12345 sends "2345".
        /// </summary>
        public static void SendLabelPageSize(Stream destStream, int width, int height)
        {
            byte[] bytes = new byte[4];
            bytes[0] = 0x02;
            bytes[1] = (byte)'K';
            bytes[2] = 0x00;
            bytes[3] = 0x0c;

            destStream.Write(bytes, 0, bytes.Length);

            byte[] numBytes = new byte[4];

            int nBytesWritten = ConvertNum(ref numBytes, 4, width, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);

            nBytesWritten = ConvertNum(ref numBytes, 4, height, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);
        }

        /// <summary>
        /// Same layout as SendLabelPageSize under subcode 0x0D, carrying the printable width and
        /// height.
        /// </summary>
        public static void SendLabelPrintableAreaSize(Stream destStream, int width, int height)
        {
            byte[] bytes = new byte[4];
            bytes[0] = 0x02;
            bytes[1] = (byte)'K';
            bytes[2] = 0x00;
            bytes[3] = 0x0d;

            destStream.Write(bytes, 0, bytes.Length);

            byte[] numBytes = new byte[4];

            int nBytesWritten = ConvertNum(ref numBytes, 4, width, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);

            nBytesWritten = ConvertNum(ref numBytes, 4, height, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);
        }

        /// <summary>
        /// Same layout again under subcode 0x0E, carrying the x and y offset of the printable
        /// region.
        /// </summary>
        public static void SendLabelPrintableRegionOffset(Stream destStream, int xoffset, int yoffset)
        {
            byte[] bytes = new byte[4];
            bytes[0] = 0x02;
            bytes[1] = (byte)'K';
            bytes[2] = 0x00;
            bytes[3] = 0x0e;

            destStream.Write(bytes, 0, bytes.Length);

            byte[] numBytes = new byte[4];

            int nBytesWritten = ConvertNum(ref numBytes, 4, xoffset, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);

            nBytesWritten = ConvertNum(ref numBytes, 4, yoffset, false, false,
                true, 10);

            destStream.Write(numBytes, 0, 4);
        }

        /// <summary>
        /// Sends STX p and a three-byte signed field, a sign character then two digits: 0 sends
        /// "+00", 5 sends "+05" and -7 sends "-07".
        /// </summary>
        public static void SendSTXp(Stream destStream, int value)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'p';

            destStream.Write(bytes, 0, 2);

            // Three bytes hold the sign plus the two digits requested from ConvertNum, which
            // returns 3 for this call.
            byte[] pBuff = new byte[3];

            int bytesWritten = ConvertNum(ref pBuff, 2, value, true, false,
                true, 10);

            destStream.Write(pBuff, 0, 3);
        }

        /// <summary>
        /// Same three-byte signed field as SendSTXp, under the letter o.
        /// </summary>
        public static void SendSTXo(Stream destStream, int value)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'o';

            destStream.Write(bytes, 0, 2);

            byte[] pBuff = new byte[3];

            int bytesWritten = ConvertNum(ref pBuff, 2, value, true, false,
                true, 10);

            destStream.Write(pBuff, 0, 3);
        }

        /// <summary>
        /// Same three-byte signed field as SendSTXp, under the letter O.
        /// </summary>
        public static void SendSTXO(Stream destStream, int value)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'O';

            destStream.Write(bytes, 0, 2);

            byte[] pBuff = new byte[3];

            int bytesWritten = ConvertNum(ref pBuff, 2, value, true, false,
                true, 10);

            destStream.Write(pBuff, 0, 3);
        }

        /// <summary>
        /// Same three-byte signed field as SendSTXp, under the letter b.
        /// </summary>
        public static void SendSTXb(Stream destStream, int value)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'b';

            destStream.Write(bytes, 0, 2);

            byte[] pBuff = new byte[3];

            int bytesWritten = ConvertNum(ref pBuff, 2, value, true, false,
                true, 10);

            destStream.Write(pBuff, 0, 3);
        }

        public static void SendSTXA(Stream destStream)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'A';

            destStream.Write(bytes, 0, 2);
        }

        public static void SendSTXQ(Stream destStream)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'Q';  // QC - print pitch option, i.e. character pitch when in text mode   

            destStream.Write(bytes, 0, 2);
        }

        public static void SendSTXa(Stream destStream)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'a';  // begin RLE raster data

            destStream.Write(bytes, 0, 2);
        }

        public static void SendSTXG(Stream destStream)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 0x02;
            bytes[1] = (byte)'G';

            destStream.Write(bytes, 0, 2);
        }

        public static void SendSTXI(Stream destStream, int pageCount)
        {
            byte[] bytes = new byte[7];
            bytes[0] = 0x02;
            bytes[1] = (byte)'I';
            bytes[2] = (byte)'B'; // B-bmp I-image
            bytes[3] = (byte)'U'; // U-up to LD L-left to right T-top to bottom D-down
            bytes[4] = (byte)'l'; // l-left xPosition
            bytes[5] = (byte)'b';
            bytes[6] = (byte)'l'; // l-bottom yPosition

            destStream.Write(bytes, 0, bytes.Length);

            // Ten bytes are enough for the ten digits of the largest positive int.
            byte[] mapName = new byte[10];

            // Passing 0 as the byte count makes ConvertNum size the field to the value.
            int nBytesWritten = ConvertNum(ref mapName, 0, pageCount, false, false,
                true, 10);

            destStream.Write(mapName, 0, nBytesWritten);

            byte terminator = 0x0D;
            destStream.WriteByte(terminator);
        }

        /// <summary>
        /// Sends STX M and one raw byte: 1 for PrintMultiLabelDontCut, 2 for NoCutOrAdvance, and 0
        /// for Cut or any other value.
        /// </summary>
        public static void SendStxM(Stream destStream,
            EndOfJobCutOption cutOption)
        {
            byte[] cmd = new byte[2] { 0x2, 0x4D };

            destStream.Write(cmd, 0, 2);

            byte stxVal = 0;

            if (cutOption is EndOfJobCutOption.PrintMultiLabelDontCut)
                stxVal = 0x1;
            else if (cutOption is EndOfJobCutOption.Cut)
                stxVal = 0x0;
            else if (cutOption is EndOfJobCutOption.NoCutOrAdvance)
                stxVal = 0x2;

            destStream.WriteByte(stxVal);
        }

        /// <summary>
        /// Sends STX W and a raw byte, 1 when trailing white space is included and 0 otherwise.
        /// </summary>
        public static void SendStxW(Stream destStream, bool includeTrailingWhiteSpace)
        {
            byte[] cmd = new byte[2] { 0x2, 0x57 };

            destStream.Write(cmd, 0, 2);

            byte stxVal = 0;

            if (includeTrailingWhiteSpace)
                stxVal = 1;
            else
                stxVal = 0;

            destStream.WriteByte(stxVal);
        }

        /// <summary>
        /// Sends STX D and a five-byte field of sign plus four digits, so 3 documents sends
        /// "+0003"; counts above 9999 keep only the last four digits.
        /// </summary>
        public static void SendStxD(Stream destStream, int documents)
        {
            byte[] cmd = new byte[2];
            cmd[0] = 0x2;
            cmd[1] = 0x44; // 'D'

            destStream.Write(cmd, 0, cmd.Length);

            byte[] countBuffer = new byte[5];
            int nBytesWritten = ConvertNum(ref countBuffer, 4, documents, true, false, true, 10);
            destStream.Write(countBuffer, 0, nBytesWritten);
        }

        /// <summary>
        /// Same five-byte signed field as SendStxD under the letter C, so 2 copies sends "+0002".
        /// </summary>
        public static void SendStxC(Stream destStream, int copies)
        {
            byte[] cmd = new byte[2];
            cmd[0] = 0x2;
            cmd[1] = 0x43; // 'C'

            destStream.Write(cmd, 0, cmd.Length);

            byte[] countBuffer = new byte[5];
            int nBytesWritten = ConvertNum(ref countBuffer, 4, copies, true, false, true, 10);
            destStream.Write(countBuffer, 0, nBytesWritten);
        }

        /// <summary>
        /// STX c followed by a raw 1 or 0 byte, not an ASCII digit.
        /// </summary>
        public static void SendStxc(Stream destStream, bool collate)
        {
            byte[] cmd = new byte[2];
            cmd[0] = 0x2;
            cmd[1] = 0x63; // 'c'

            destStream.Write(cmd, 0, cmd.Length);

            byte val = (byte)(collate ? 1 : 0);
            destStream.WriteByte(val);
        }

        // X position in dots
        public static void SendXCURS(Stream destStream, int value)
        {
            // The cursor move is the bare letter X followed by the value as two raw bytes, low
            // byte first: 300 sends 0x2C 0x01, and anything above 65535 keeps only its low 16
            // bits.
            byte[] bytes = new byte[1];

            bytes[0] = (byte)'X';

            destStream.Write(bytes, 0, bytes.Length);
            destStream.WriteByte((byte)value);
            destStream.WriteByte((byte)(value >> 8));
        }

        // Y position in dots
        public static void SendYCURS(Stream destStream, int value)
        {
            // Same encoding as SendXCURS under the letter Y.
            byte[] bytes = new byte[1];

            bytes[0] = (byte)'Y';

            destStream.Write(bytes, 0, bytes.Length);
            destStream.WriteByte((byte)value);
            destStream.WriteByte((byte)(value >> 8));
        }

        /// <summary>
        /// Ends the image data opened by SendSTXI with two 0xFF bytes and a carriage return.
        /// </summary>
        public static void SendSTXITerminator(Stream destStream)
        {
            byte[] bytes = new byte[3];
            bytes[0] = 0xFF;
            bytes[1] = 0xFF;
            bytes[2] = 0x0D;

            destStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Sends STX K 0x00 0x0B, pairing with the 0x0A of SendPrintJobName; the name only decides
        /// whether anything is sent, since an empty one writes nothing, and its characters are
        /// never written.
        /// </summary>
        public static void SendPrintJobNameEnd(Stream destStream, string printJobName)
        {
            if (printJobName.Length > 0)
            {
                byte[] bytes = new byte[4];
                bytes[0] = 0x02;
                bytes[1] = (byte)'K';
                bytes[2] = 0x00;
                bytes[3] = 0x0b;

                destStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// A raw dot row is the 0x80 marker, one length byte, then byteCount bytes copied from
        /// pData starting at offset.
        /// </summary>
        public static void SendDotRow(Stream destStream, byte[] pData, int offset, int byteCount)
        {
            byte[] bytes = new byte[1];
            bytes[0] = 0x80;

            destStream.Write(bytes, 0, bytes.Length);

            destStream.WriteByte((byte)byteCount);

            destStream.Write(pData, offset, byteCount);
        }

        /// <summary>
        /// Writes only the 0x81 marker and the count byte; this method writes no row data.
        /// </summary>
        public static void SendRleRow(Stream destStream, int byteCount)
        {
            byte[] bytes = new byte[1];
            bytes[0] = 0x81;

            destStream.Write(bytes, 0, bytes.Length);

            destStream.WriteByte((byte)byteCount);
        }

        /// <summary>
        /// A repeat is 0x00 0x00 0xFF followed by the count as one byte, so one command covers at
        /// most 255 lines; SendLineRepeat in the generator splits larger counts into several calls.
        /// </summary>
        public static void SendLineRepeat(Stream destStream, int lineRepeatCount)
        {
            byte[] bytes = new byte[3];
            bytes[0] = 0x00;
            bytes[1] = 0x00;
            bytes[2] = 0xff;

            destStream.Write(bytes, 0, bytes.Length);

            destStream.WriteByte((byte)lineRepeatCount);
        }

        /// <summary>
        /// Writes nValToWrite as digits in base nBase into pBuff from index 0 and returns how many
        /// bytes it wrote, sign included. With bWriteSign a '+' or '-' comes first. nBytesToWrite
        /// fixes the digit count, padding with zeros or dropping high digits, and 0 means use as
        /// many digits as the value needs. bStoreInAscii adds '0' to each digit so it reads as
        /// text, and bLowByteFirst chooses whether the least significant digit comes first or last.
        /// </summary>
        private static int ConvertNum(ref byte[] pBuff,
            int nBytesToWrite,
            int nValToWrite,
            bool bWriteSign,
            bool bLowByteFirst,
            bool bStoreInAscii,
            int nBase)
        {
            int nCurrentPos = 0;
            int nCurrentVal;
            int nNumBytesWritten = 0;
            int i;
            int n;
            int byteIndexDelta;
            byte add = 0;

            // Without ASCII, each byte holds the bare digit value, 0 to nBase-1.
            if (bStoreInAscii)
                add = (byte)'0';

            nCurrentVal = nValToWrite;

            if (bWriteSign)
            {
                if (nValToWrite < 0)
                {
                    pBuff[nCurrentPos++] = (byte)'-';
                    // The digits are then built from the magnitude, with the sign already stored.
                    nCurrentVal = -nValToWrite;
                }
                else
                {
                    pBuff[nCurrentPos++] = (byte)'+';
                }
                nNumBytesWritten++;
            }

            // Calculate # of bytes needed to store value
            if (nBytesToWrite == 0)
            {
                // Zero still needs one digit, because the counting loop below would stop at once
                // and leave the field empty.
                if (nCurrentVal == 0)
                {
                    nBytesToWrite = 1;
                }
                else
                {
                    n = nCurrentVal;
                    // Counts digits by dividing until nothing is left: 812 in base 10 gives 3.
                    while (n != 0)
                    {
                        ++nBytesToWrite;
                        n /= nBase;
                    }
                }
            }

            if (bLowByteFirst)
            {
                byteIndexDelta = 1;
            }
            else
            {
                // For most-significant-first output, start at the last digit slot and walk
                // backwards, leaving any sign byte in front.
                nCurrentPos += nBytesToWrite - 1;
                byteIndexDelta = -1;
            }

            for (i = 0; i < nBytesToWrite; i++)
            {
                // This is nCurrentVal modulo nBase. Tracing 812 into four slots from the back
                // writes '2' at slot 3, '1' at slot 2, '8' at slot 1 and, once the value is 0, '0'
                // at slot 0.
                pBuff[nCurrentPos] =
                    (byte)(nCurrentVal - (nCurrentVal / nBase) * nBase +
                        add);

                nCurrentPos += byteIndexDelta;
                nCurrentVal /= nBase; // remove the LSB
            }
            // The returned count is the sign byte plus the digits, so "+05" gives 3.
            nNumBytesWritten += nBytesToWrite;

            return nNumBytesWritten;
        }
    }
}

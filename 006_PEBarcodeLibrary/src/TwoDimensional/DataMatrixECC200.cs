using System;
using System.Collections.Generic;
using System.Text;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using ZXing;
using ZXing.Datamatrix.Encoder;

namespace PE.BarcodeLibrary.TwoDimensional
{
    /// <summary>
    /// Builds an ECC 200 Data Matrix symbol from bytes: ASCII encodation (digit pairs in one
    /// codeword, bytes above 127 behind an upper shift, 232 passed as FNC1), padding to the
    /// symbol's capacity, Reed-Solomon error correction and module placement (the last two from
    /// ZXing), then the finder and clock patterns of every data region.
    /// </summary>
    internal class DataMatrixECC200
    {
        private const int UpperShift = 235;
        private const int Pad = 129;
        private const int Fnc1 = 232;

        private readonly DataMatrixEncoder.StringEncoding _encoding;

        public DataMatrixECC200(DataMatrixEncoder.StringEncoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// The symbol's modules, one byte each (1 dark), row by row from the bottom row up. A
        /// requested size (both non-zero) is used when the data fits it; otherwise, and for a zero
        /// size, the smallest symbol of the shape is taken. The size used is handed back.
        /// </summary>
        public byte[] Encode(ref int matrixWidth, ref int matrixHeight, byte[] data, DmxShape shape)
        {
            List<int> codewords = EncodeAscii(data);

            SymbolShapeHint hint = shape == DmxShape.Square ? SymbolShapeHint.FORCE_SQUARE
                : shape == DmxShape.Rectangular ? SymbolShapeHint.FORCE_RECTANGLE : SymbolShapeHint.FORCE_NONE;
            SymbolInfo symbol = null;
            if (matrixWidth > 0 && matrixHeight > 0)
            {
                var size = new Dimension(matrixWidth, matrixHeight);
                symbol = SymbolInfo.lookup(codewords.Count, SymbolShapeHint.FORCE_NONE, size, size, false);
            }
            symbol ??= SymbolInfo.lookup(codewords.Count, hint, null, null, false);
            if (symbol == null)
                throw new ArgumentException("The data does not fit in a Data Matrix symbol.");

            // Pad codewords: 129 first, then 129 scrambled by the position (the 253-state rule).
            int dataCount = codewords.Count;
            int capacity = symbol.getCodewordCount() - symbol.getErrorLengthForInterleavedBlock(1) * symbol.getInterleavedBlockCount();
            for (int i = dataCount; i < capacity; i++)
            {
                if (i == dataCount)
                    codewords.Add(Pad);
                else
                {
                    int value = Pad + ((149 * (i + 1)) % 253) + 1;
                    codewords.Add(value > 254 ? value - 254 : value);
                }
            }

            var text = new StringBuilder();
            foreach (int c in codewords)
                text.Append((char)c);
            string withEcc = ErrorCorrection.encodeECC200(text.ToString(), symbol);

            var placement = new DefaultPlacement(withEcc, symbol.getSymbolDataWidth(), symbol.getSymbolDataHeight());
            placement.place();

            int width = symbol.getSymbolWidth();
            int height = symbol.getSymbolHeight();
            var modules = new bool[height, width];
            int matrixY = 0;
            for (int y = 0; y < symbol.getSymbolDataHeight(); y++)
            {
                int matrixX;
                if (y % symbol.matrixHeight == 0)
                {
                    // Top edge of a region: alternating (clock track).
                    for (int x = 0; x < width; x++)
                        modules[matrixY, x] = x % 2 == 0;
                    matrixY++;
                }

                matrixX = 0;
                for (int x = 0; x < symbol.getSymbolDataWidth(); x++)
                {
                    // Left edge of a region: solid (finder).
                    if (x % symbol.matrixWidth == 0)
                        modules[matrixY, matrixX++] = true;
                    modules[matrixY, matrixX++] = placement.getBit(x, y);
                    // Right edge of a region: alternating (clock track).
                    if (x % symbol.matrixWidth == symbol.matrixWidth - 1)
                        modules[matrixY, matrixX++] = y % 2 == 0;
                }
                matrixY++;

                if (y % symbol.matrixHeight == symbol.matrixHeight - 1)
                {
                    // Bottom edge of a region: solid (finder).
                    for (int x = 0; x < width; x++)
                        modules[matrixY, x] = true;
                    matrixY++;
                }
            }

            matrixWidth = width;
            matrixHeight = height;
            var result = new byte[width * height];
            for (int row = 0; row < height; row++)
                for (int x = 0; x < width; x++)
                    result[row * width + x] = (byte)(modules[height - 1 - row, x] ? 1 : 0);
            return result;
        }

        /// <summary>
        /// ASCII encodation: two digits in one codeword (130 + their value), other bytes below 128
        /// as the byte plus 1, 232 as FNC1, bytes above 127 as an upper shift and the byte less 127.
        /// </summary>
        internal static List<int> EncodeAscii(byte[] data)
        {
            var codewords = new List<int>();
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                if (IsDigit(b) && i + 1 < data.Length && IsDigit(data[i + 1]))
                {
                    codewords.Add(130 + (b - '0') * 10 + (data[i + 1] - '0'));
                    i++;
                }
                else if (b == Fnc1)
                    codewords.Add(Fnc1);
                else if (b < 128)
                    codewords.Add(b + 1);
                else
                {
                    codewords.Add(UpperShift);
                    codewords.Add(b - 127);
                }
            }
            return codewords;
        }

        private static bool IsDigit(byte b)
        {
            return b >= '0' && b <= '9';
        }
    }
}

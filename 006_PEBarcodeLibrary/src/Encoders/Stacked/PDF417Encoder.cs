using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using CymeNia.UDF;
using ZXing;
using ZXing.Common;
using BitArray = System.Collections.BitArray;
using ZXing.PDF417.Internal;

namespace PE.BarcodeLibrary.Encoders.Stacked
{
    /// <summary>
    /// Handles the encoding of the PDF417 barcode with ZXing's PDF417 writer. The option prefix
    /// gives the columns ({ROWLEN=n}), the rows ({ROWCOUNT=n}), the security level ({ECC0} to
    /// {ECC8}) and truncation ({TRUNCATED}). The model has one row of modules for each PDF417 row.
    /// </summary>
    public sealed class PDF417Encoder : Encoder
    {
        /// <summary>
        /// The most text characters a PDF417 symbol holds.
        /// </summary>
        private const int MaxTextLength = 1850;

        private readonly MultiFormatWriter _writer = new MultiFormatWriter();

        public PDF417Encoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            string data = new Extractor().Extract(input);
            data.NullOrEmpty();
            if (data.Length > MaxTextLength)
                throw new ArgumentException($"PDF417 holds at most {MaxTextLength} characters.");
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var extractor = new Extractor();
            string data = extractor.Extract(input);

            int columns = Math.Max(1, Math.Min(30, extractor.GetPDFRowLength()));
            int rows = Math.Max(3, Math.Min(90, extractor.GetPDFColumnHeigth()));
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.MARGIN, 0 },
                { EncodeHintType.ERROR_CORRECTION, (PDF417ErrorCorrectionLevel)extractor.GetPDFECC() },
                { EncodeHintType.PDF417_COMPACT, extractor.GetPDFTruncated() },
                // The columns are kept as asked; the rows may grow with the data.
                { EncodeHintType.PDF417_DIMENSIONS, new Dimensions(columns, columns, rows, 90) },
                { EncodeHintType.CHARACTER_SET, "ISO-8859-1" }
            };

            // ZXing turns a symbol to the orientation of the size asked for: ask for a wide one,
            // and for a tall one when the symbol comes back turned.
            BitMatrix matrix = _writer.encode(data, BarcodeFormat.PDF_417, 1, 1, hints);
            if (!StartsWithStartPattern(matrix))
                matrix = _writer.encode(data, BarcodeFormat.PDF_417, 1, 2, hints);

            // The writer draws every row several lines high: keep one line of each row.
            var lines = new List<BitArray>();
            for (int y = 0; y < matrix.Height; y++)
            {
                var line = new BitArray(matrix.Width);
                for (int x = 0; x < matrix.Width; x++)
                    line.Set(x, matrix[x, y]);
                if (lines.Count == 0 || !SameLine(lines[^1], line))
                    lines.Add(line);
            }

            return new MatrixBarcodeModel(BarcodeType.PDF417, lines, data);
        }

        /// <summary>
        /// PDF417 rows begin with the start pattern 81111113: eight dark modules, then alternating.
        /// </summary>
        private static bool StartsWithStartPattern(BitMatrix matrix)
        {
            const string start = "11111111010101000";
            if (matrix.Width < start.Length)
                return false;
            for (int x = 0; x < start.Length; x++)
            {
                if (matrix[x, 0] != (start[x] == '1'))
                    return false;
            }
            return true;
        }

        private static bool SameLine(BitArray a, BitArray b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}

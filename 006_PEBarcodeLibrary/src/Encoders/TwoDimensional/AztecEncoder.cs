/*
 * Validates and encodes Aztec symbols. Validate runs the base check, then the NullOrEmpty check on
 * the data that Extractor takes from the input. Encode extracts the same data and hands its UTF-8
 * bytes to ZXing, which picks the symbol. It then copies ZXing's matrix, top row first, into bit
 * arrays for the matrix model.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;
using ZXing.Aztec.Internal;
using ZXing.Common;
using BitArray = System.Collections.BitArray;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    /// <summary>
    /// Handles the encoding of the Aztec barcode with ZXing's Aztec encoder: the smallest symbol
    /// that holds the data with the default share (33%) of error correction.
    /// </summary>
    public sealed class AztecEncoder : TwoDimensionalEncoder
    {
        public AztecEncoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
        }

        internal override string Validate(string input)
        {
            input = base.Validate(input);
            new Extractor().Extract(input).NullOrEmpty();
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            string data = new Extractor().Extract(input);
            // UTF-8 turns a character beyond ASCII into several bytes, so "é" costs two bytes of
            // symbol capacity.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // ZXing's matrix is indexed [x, y], so the loop below reads column x of row y.
            BitMatrix matrix = ZXing.Aztec.Internal.Encoder.encode(bytes, ZXing.Aztec.Internal.Encoder.DEFAULT_EC_PERCENT, ZXing.Aztec.Internal.Encoder.DEFAULT_AZTEC_LAYERS).Matrix;

            var rows = new List<BitArray>();
            for (int y = 0; y < matrix.Height; y++)
            {
                var row = new BitArray(matrix.Width);
                for (int x = 0; x < matrix.Width; x++)
                    row.Set(x, matrix[x, y]);
                rows.Add(row);
            }

            // The model keeps the extracted data, not the whole input.
            return new MatrixBarcodeModel(BarcodeType.Aztec, rows, data);
        }
    }
}

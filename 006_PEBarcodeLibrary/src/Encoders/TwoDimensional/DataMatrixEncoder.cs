using System;
using System.Collections;
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.TwoDimensional;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    /// <summary>
    /// Handles the encoding of the ECC 200 Data Matrix barcode. The option prefix may give the
    /// symbol size ({SIZE=16x16}) and shape ({Square}, {Rectangular}); the data is taken byte for
    /// byte (characters up to 255).
    /// </summary>
    public sealed class DataMatrixEncoder : TwoDimensionalEncoder
    {
        /// <summary>
        /// How the data's characters become codewords.
        /// </summary>
        public enum StringEncoding
        {
            ASCII
        }

        /// <summary>
        /// The capacity of the largest square (144x144) and rectangular (16x48) symbols, in digits
        /// and in other characters.
        /// </summary>
        private const int MaxSquareDigits = 3116;
        private const int MaxSquareCharacters = 2335;
        private const int MaxRectangularDigits = 98;
        private const int MaxRectangularCharacters = 72;

        public DataMatrixEncoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
        }

        /// <summary>
        /// Refuses data longer than the largest symbol of the shape holds.
        /// </summary>
        internal static void ValidateMaximumDataLength(bool onlyNumbers, DmxShape shape, int length)
        {
            int max = shape == DmxShape.Rectangular
                ? (onlyNumbers ? MaxRectangularDigits : MaxRectangularCharacters)
                : (onlyNumbers ? MaxSquareDigits : MaxSquareCharacters);
            if (length > max)
                throw new ArgumentException($"Data Matrix holds at most {max} such characters.");
        }

        internal override string Validate(string input)
        {
            input = base.Validate(input);
            var extractor = new Extractor();
            string data = extractor.Extract(input);
            data.NullOrEmpty();
            foreach (char c in data)
            {
                if (c > 255)
                    throw new ArgumentException("input contains invalid symbols");
            }

            bool onlyNumbers = true;
            foreach (char c in data)
                onlyNumbers &= char.IsAsciiDigit(c);
            ValidateMaximumDataLength(onlyNumbers, extractor.MatrixShape, data.Length);
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var extractor = new Extractor();
            string data = extractor.Extract(input);

            var bytes = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                bytes[i] = (byte)data[i];

            int width = extractor.MatrixWidth;
            int height = extractor.MatrixHeight;
            byte[] modules = new DataMatrixECC200(StringEncoding.ASCII).Encode(ref width, ref height, bytes, extractor.MatrixShape);

            // The modules come bottom row first; the model lists the rows from the top.
            var rows = new List<BitArray>();
            for (int j = height - 1; j >= 0; j--)
            {
                var row = new BitArray(width);
                for (int i = 0; i < width; i++)
                    row.Set(i, modules[width * j + i] != 0);
                rows.Add(row);
            }

            return new MatrixBarcodeModel(BarcodeType.DataMatrix, rows, data);
        }
    }
}

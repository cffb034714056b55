using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Encoders.Linear.Twooffive;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Linear
{
    public class ITF14Encoder : Encoders.Linear.LinearEncoder
    {
        /// <summary>
        /// Input must be exactly 13 digits once extracted; the check digit makes the fourteenth.
        /// </summary>
        internal static Dictionary<string, int?> Charset = new Dictionary<string, int?>
            {
                { @"^\d{13}$", 13 }
            };

        public ITF14Encoder()
            : base(CheckDigitAlgorithm.MOD10, new[] { CheckDigitAlgorithm.MOD10 }, Charset)
        {
        }

        /// <summary>
        /// Encodes and returns the inputted data within the necessary segments for the barcode.
        /// </summary>
        /// <param name="input">The input data as a string.</param>
        /// <param name="algorithm">The algorithm computing the check digit to be included with the encoded data.</param>
        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            var extractor = new Extractor();
            var checkDigit = string.Empty;
            // Validation and encoding both run the extractor, so any bearer setting it finds is
            // read from the raw input and left out of the digits.
            input = extractor.Extract(input);
            var info = input;
            // With no algorithm the digits are encoded as they are and the text gets no check
            // digit.
            if (algorithm != null)
            {
                checkDigit = algorithm.Invoke(input);
                input = input + checkDigit;
            }

            var segments = Encoders.Linear.Twooffive.Family2of5.EncodeInterleave2of5(input);
            // A nonzero bearer setting adds a quiet zone on each side so the bearer bars do not
            // touch the outer bars.
            if (extractor.Int25ITF14Bearer != 0)
            {
                segments.Insert(0, Family2of5.QuitZone);
                segments.Add(Family2of5.QuitZone);
            }

            var barcodeModel = new LinearBarcodeModel(
                BarcodeType.ITF14, segments, info + checkDigit, checkDigit);
            barcodeModel.BearerBars = extractor.Int25ITF14Bearer;
            return barcodeModel;
        }

        /// <summary>
        /// Checks the input data against the charset and the maximum length of this barcode.
        /// </summary>
        /// <param name="input">The data to check.</param>
        /// <returns>The input data if it is valid; otherwise an exception is thrown.</returns>
        internal override string Validate(string input)
        {
            input.NullOrEmpty();

            var extractor = new Extractor();
            // An input that is only bearer markup extracts to nothing and is rejected here, as is
            // an empty input.
            extractor.Extract(input).NullOrEmpty();
            var clean = extractor.Extract(input);
            foreach (KeyValuePair<string, int?> charPair in Charset)
            {
                if (!Regex.IsMatch(clean, charPair.Key))
                {
                    throw new ArgumentException("Input string contains invalid symbol(s)", "input");
                }
            }

            // The pattern already pins the length to 13, so this only guards against a changed
            // pattern.
            if (clean.Length > 13)
            {
                throw new InvalidLengthException();
            }

            return input;
        }
    }
}

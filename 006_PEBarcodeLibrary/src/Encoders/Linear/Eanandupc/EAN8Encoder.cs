using System;
using System.Text;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;

namespace PE.BarcodeLibrary.Encoders.Linear.Eanandupc
{
    /// <summary>
    /// Handles the encoding of the Linear EAN8 Barcode.
    /// </summary>
    internal class EAN8Encoder : LinearEncoder
    {
        /// <summary>
        /// Exactly seven digits are accepted; the eighth, the check digit, is always computed here.
        /// </summary>
        private static readonly Dictionary<String, Int32?> Charset = new Dictionary<String, Int32?> { { @"^\d{7}$", 7 } };

        /// <summary>
        /// Initializes a new instance of the <see cref="EAN8Encoder"/> class.
        /// </summary>
        public EAN8Encoder()
            : base(CheckDigitAlgorithm.MOD10, new[] { CheckDigitAlgorithm.MOD10 }, EAN8Encoder.Charset)
        { }
        /// <summary>
        /// Encodes the EAN8 barcode.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <returns></returns>
        internal override BarcodeModel Encode(String input, CheckDigitAlgorithmHandle algorithm)
        {
            // Each ASCII digit is turned into its value, for example '7' becomes 7, so it can
            // index the pattern tables.
            Byte[] digits = Encoding.ASCII.GetBytes(input);
            for (Int32 i = 0; i < digits.Length; i++)
            {
                digits[i] = (Byte)Char.GetNumericValue((char)digits[i]);
            }
            // Layout: guard, four left digits, centre guard, three data digits, check digit,
            // guard, which makes 11 segments.
            Segment[] segments = new Segment[11];
            segments[0] = FamilyEanAndUpc.NormalGuardBarPattern;//left guard bar
            for (Int32 i = 0; i < 4; i++) //left character set A stream
            {
                segments[1 + i] = FamilyEanAndUpc.GetDataSegment(0, digits[i]);
            }
            segments[5] = FamilyEanAndUpc.CenterGuardBarPattern;//center guard bar
            for (Int32 i = 4; i < 7; i++)//Right character set C stream
            {
                // With i from 4 to 6 this fills slots 6 to 8, just after the centre guard in slot
                // 5.
                segments[2 + i] = FamilyEanAndUpc.GetDataSegment(2, digits[i]);
            }
            // A failing handler is not caught here, and an empty result would throw on result[0].
            String result = algorithm(input);//check digit
            segments[9] = FamilyEanAndUpc.GetDataSegment(2, (Byte)Char.GetNumericValue(result[0]));
            segments[10] = FamilyEanAndUpc.NormalGuardBarPattern;//right guard bar
            return new LinearBarcodeModel(BarcodeType.EAN8, segments, input, result);
        }
    }

}

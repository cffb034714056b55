using System;
using System.Collections.Generic;

using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using CymeNia.UDF;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Eanandupc
{
    /// <summary>
    /// Handles the encoding of the Linear UPC-A Barcode.
    /// </summary>
    public class UpcAEncoder : LinearEncoder
    {
        /// <summary>
        /// IDictionary with key as Regular Expression and value with max allowed length.
        /// </summary>
        public static IDictionary<String, Int32?> CHARSET;
        /// <summary>
        /// Initializes the static members of the <see cref="UpcAEncoder"/> class.
        /// </summary>
        static UpcAEncoder()
        {
            // Eleven digits are accepted; the twelfth, the check digit, is computed.
            CHARSET = new Dictionary<String, Int32?>();
            CHARSET.Add(@"^\d{11}$", 11);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UpcAEncoder"/> class.
        /// </summary>
        public UpcAEncoder()
            : base(CheckDigitAlgorithm.MOD10, Arrays.AsList(CheckDigitAlgorithm.MOD10), CHARSET)
        { }
        /// <summary>
        /// Encodes the UPC-A barcode.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <returns></returns>
        internal override BarcodeModel Encode(String input, CheckDigitAlgorithmHandle algorithm)
        {
            Byte[] digits = System.Text.Encoding.ASCII.GetBytes(input);
            for (Int32 i = 0; i < digits.Length; i++)
            {
                digits[i] = (Byte)Char.GetNumericValue((char)digits[i]);
            }
            // Layout: guard, first digit, five left digits, centre guard, five right digits, check
            // digit, guard, which makes 15 segments.
            Segment[] segments = new Segment[15];
            segments[0] = FamilyEanAndUpc.NormalGuardBarPattern; //left guard bar
            // The first digit is a Guard segment with a height mask, so it is drawn like the guard
            // bars.
            segments[1] = FamilyEanAndUpc.GetSegment(SegmentType.Guard, 0, digits[0], 0x1555);// special case for "0"
            for (Int32 i = 1; i < 6; i++)// left character set A stream
            {
                segments[1 + i] = FamilyEanAndUpc.GetDataSegment(0, digits[i]);
            }
            segments[7] = FamilyEanAndUpc.CenterGuardBarPattern;//center guard bar
            for (Int32 i = 6; i < 11; i++) // Right character set C stream
            {
                segments[2 + i] = FamilyEanAndUpc.GetDataSegment(2, digits[i]);
            }
            String result = String.Empty;
            try
            {
                // If the handler fails the error is logged, result stays empty, and result[0]
                // below then throws.
                result = algorithm(input);//check digit
            }
            catch (Exception exception)
            {
                ProxyLogger.Instance.Error(this.GetType(), exception, string.Empty,  "Encode");
            }
            // The check digit is also drawn as a Guard segment, using table 2.
            segments[13] = FamilyEanAndUpc.GetSegment(SegmentType.Guard, 2, (Byte)Char.GetNumericValue(result[0]), 0x1555);
            segments[14] = FamilyEanAndUpc.NormalGuardBarPattern;//right guard bar
            return new LinearBarcodeModel(BarcodeType.UPCA, Arrays.AsList(segments), input, result);
        }
    }
}

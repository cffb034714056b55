using System;
using System.Collections.Generic;

using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using CymeNia.UDF;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Eanandupc
{
    /// <summary>
    /// Handles the encoding of the Linear UPC-E Barcode.
    /// </summary>
    public class UpcEEncoder : LinearEncoder
    {
        /// <summary>
        /// IDictionary with key as Regular Expression and value with max allowed length.
        /// </summary>
        public static IDictionary<String, Int32?> CHARSET;
        /// <summary>
        /// The special guard bar
        /// </summary>
        public static Segment SpecialGuardBar = new Segment(SegmentType.Guard, 0x06, 0x15, 0, 0x555);
        /// <summary>
        /// Initializes the static members of the <see cref="UpcEEncoder"/> class.
        /// </summary>
        static UpcEEncoder()
        {
            // The first four patterns are 11-digit data that can be compressed; the last is 7
            // digits already in UPC-E form. Every form starts with number system 0 or 1.
            CHARSET = new Dictionary<String, Int32?>();
            CHARSET.Add(@"^([0-1]\d{4}[1-9][0]{4}[5-9])$", 11);
            CHARSET.Add(@"^([0-1]\d{3}[1-9][0]{5}\d)$", 11);
            CHARSET.Add(@"^([0-1]\d{2}[0-2][0]{4}\d{3})$", 11);
            CHARSET.Add(@"^([0-1]\d{2}[3-9][0]{5}\d{2})$", 11);
            CHARSET.Add(@"^([0-1]\d{6})$", 7);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UpcEEncoder"/> class.
        /// </summary>
        public UpcEEncoder()
            : base(CheckDigitAlgorithm.MOD10, Arrays.AsList(CheckDigitAlgorithm.MOD10), CHARSET)
        { }
        /// <summary>
        /// Encodes the UPC-E barcode.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <returns></returns>
        internal override BarcodeModel Encode(String input, CheckDigitAlgorithmHandle algorithm)
        {
            //adding missed zeros
            var expandedData = input;
            // The last of the seven digits decides where the zeros go. For example, 0123453
            // expands to 01234000005.
            if (input.Length == 7)
            {
                switch ((int)(Char.GetNumericValue(input[6])))
                {
                    case 0:
                        expandedData = input.Substring(0, 3) + input.Substring(6, 1) + "0000" + input.Substring(3, 3);
                        break;
                    case 1:
                        expandedData = input.Substring(0, 3) + input.Substring(6, 1) + "0000" + input.Substring(3, 3);
                        break;
                    case 2:
                        expandedData = input.Substring(0, 3) + input.Substring(6, 1) + "0000" + input.Substring(3, 3);
                        break;
                    case 3:
                        expandedData = input.Substring(0, 4) + "00000" + input.Substring(4, 2);
                        break;
                    case 4:
                        expandedData = input.Substring(0, 5) + "00000" + input.Substring(5, 1);
                        break;
                    default:
                        expandedData = input.Substring(0, 6) + "0000" + input.Substring(6, 1);
                        break;
                }
            }
            //efficiently calculate the check digit before the actual data is modified
            String result = string.Empty;
            try
            {
                // The check digit is always computed on the 11-digit form, whichever form was
                // given.
                result = algorithm(expandedData);
            }
            catch (Exception exception)
            {
                ProxyLogger.Instance.Error(this.GetType(), exception, string.Empty,  "Encode");
            }
            Byte[] digits = System.Text.Encoding.ASCII.GetBytes(input);
            for (Int32 i = 0; i < digits.Length; i++)
            {
                digits[i] = (Byte)Char.GetNumericValue((char)digits[i]);
            }
            //compress the 11-digit data to the 7-digit UPC-E form
            if (!(input.Length == 7))
            {
                // These branches must stay in step with the CHARSET patterns; the else branch
                // covers the pattern with digit 3 from 3 to 9.
                if (((Byte)(digits[10]) > 4) && (Byte)(digits[6]) == 0 && (Byte)(digits[7]) == 0 && (Byte)(digits[8]) == 0 && (Byte)(digits[9]) == 0 && (Byte)(digits[5]) != 0)
                {
                    //use settings for m5digits > 0 as per the appendix samples
                    input = (digits[0]).ToString() + (digits[1]).ToString() + (digits[2]).ToString() + (digits[3]).ToString() + (digits[4]).ToString() + (digits[5]).ToString() + (digits[10]).ToString();
                }
                else if (((Byte)(digits[5]) == 0) && ((Byte)(digits[6]) == 0) && ((Byte)(digits[7]) == 0) && ((Byte)(digits[8]) == 0) && ((Byte)(digits[9]) == 0) && ((Byte)(digits[4])) != 0)
                {
                    //use settings for m4digits > 0 as per the appendix samples
                    input = (digits[0]).ToString() + (digits[1]).ToString() + (digits[2]).ToString() + (digits[3]).ToString() + (digits[4]).ToString() + (digits[10]).ToString() + 4;
                }
                else if (((sbyte)(digits[3]) < 3) && ((Byte)(digits[4]) == 0) && ((Byte)(digits[5]) == 0) && ((Byte)(digits[6]) == 0) && ((Byte)(digits[7]) == 0))
                {
                    //use settings for m3digits > 0 as per the appendix samples
                    input = (digits[0]).ToString() + (digits[1]).ToString() + (digits[2]).ToString() + (digits[8]).ToString() + (digits[9]).ToString() + (digits[10]).ToString() + (digits[3]).ToString();
                }
                else
                {
                    // Example: 01230000045 compresses to 0123453.
                    input = (digits[0]).ToString() + (digits[1]).ToString() + (digits[2]).ToString() + (digits[3]).ToString() + (digits[9]).ToString() + (digits[10]).ToString() + 3;
                }
            }

            //bar code data
            Segment[] segments = new Segment[8];
            segments[0] = FamilyEanAndUpc.NormalGuardBarPattern; //left guard bar
            digits = System.Text.Encoding.ASCII.GetBytes(input);
            for (Int32 i = 0; i < digits.Length; i++)
            {
                digits[i] = (Byte)Char.GetNumericValue((char)digits[i]);
            }
            // A failed check digit leaves result empty, and this line then throws.
            byte indexToTable = (byte)Char.GetNumericValue(result[0]);
            for (Byte i = 1; i < 7; i++)// left character set stream stream
            {
                // The parity pattern comes from the check digit and is flipped when the number
                // system digit is 1.
                byte tableId = (Byte)(((FamilyEanAndUpc.TableSelectionUPCE[indexToTable] & (1 << (6 - (Byte)i))) == 0 ? 0 : 1) ^ digits[0]);
                segments[i] = FamilyEanAndUpc.GetDataSegment(tableId, digits[i]);
            }
            // Only the six data digits are drawn; the number system digit and check digit appear
            // only through the parity.
            segments[7] = SpecialGuardBar;//special guard bar
            return new LinearBarcodeModel(BarcodeType.UPCE, Arrays.AsList(segments), input, result);
        }
    }
}

/*
 * Builds segment lists for EAN-13 and for its two- and five-digit addons. Each encoder first turns
 * its digit string into digit values. It then picks a code set for each digit and asks
 * FamilyEanAndUpc for the matching segment, framing the digits with guard or delineator segments.
 * The result is wrapped in a LinearBarcodeModel. The static constructors fill each class's
 * one-entry regex charset before any instance passes it to the LinearEncoder base. Only EAN-13
 * takes a check digit from the supplied algorithm; the addons pass None and a null check digit.
 */
namespace PE.BarcodeLibrary.Droid.Encoders.Linear.Eanandupc
{
    using System;
    using System.Collections.Generic;

    using CymeNia.UDF;
    using CymeNia.Logging;
    using Sharpen;
    using PE.BarcodeLibrary.Encoders.Barcodemodel;
    using PE.BarcodeLibrary.Encoders.Linear;
    using PE.BarcodeLibrary.Encoders.Linear.Eanandupc;

    /// <summary>
    /// Encodes 12 data digits; the 13th digit, the check digit, comes from the algorithm handle
    /// passed to Encode.
    /// </summary>
    public class Ean13Encoder : PE.BarcodeLibrary.Encoders.Linear.LinearEncoder
    {
        public Ean13Encoder()
                : base(CheckDigitAlgorithm.MOD10, Arrays.AsList(new[] { CheckDigitAlgorithm.MOD10 }), _charset)
        { 
        }

        private static readonly IDictionary<string, int?> _charset;

        static Ean13Encoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^\\d{12}$", 12);
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            var buffer = Runtime.GetBytesForString(input);
            // Converts each character to its digit value in place, e.g. '7' becomes 7, so the
            // bytes can index tables and select segments.
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)char.GetNumericValue((char)buffer[i]);
            }

            // Layout is 0 start guard, 1-6 left digits, 7 center guard, 8-12 digits 7-11, 13 check
            // digit and 14 end guard, giving 15 segments.
            var segments = new Segment[15];
            segments[0] = FamilyEanAndUpc.NormalGuardBarPattern;

            // The first digit gets no segment of its own; its table entry only decides, in its low
            // six bits, which set each left-hand digit uses.
            var tableSelection = FamilyEanAndUpc.TableSelectionEAN[(int)buffer[0]];
            for (int i = 1; i < 7; i++)
            {
                // The mask for digit i is 1 << (6 - i), so digit 1 tests bit 5 and digit 6 tests
                // bit 0; a clear bit picks set 0 and a set bit picks set 1.
                if ((tableSelection & (1 << (7 - 1 - i))) == 0)
                {
                    segments[i] = FamilyEanAndUpc.GetDataSegment(0, buffer[i]);
                }
                else
                {
                    segments[i] = FamilyEanAndUpc.GetDataSegment(1, buffer[i]);
                }

            }

            segments[7] = FamilyEanAndUpc.CenterGuardBarPattern;
            // Right-hand digits all use set 2 and land one slot later, after the center guard, so
            // buffer[7] goes to segments[8].
            for (int i = 7; i < 12; i++)
            {
                segments[i + 1] = FamilyEanAndUpc.GetDataSegment(2, buffer[i]);
            }

            // Stays empty if the algorithm throws; the exception is logged here and not rethrown.
            string checkDigit = string.Empty;
            try
            {
                // The check digit is computed from the original string, not from the converted
                // buffer.
                checkDigit = algorithm(input);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred in Ean13 encoder.");
            }

            // Only the first character of the returned check digit is encoded, in set 2 like the
            // other right-hand digits.
            segments[13] = FamilyEanAndUpc.GetDataSegment(2, (byte)char.GetNumericValue(checkDigit[0]));
            segments[14] = FamilyEanAndUpc.NormalGuardBarPattern;

            var segmentCollection = Arrays.AsList(segments);
            return new PE.BarcodeLibrary.Encoders.Linear.LinearBarcodeModel(
                BarcodeType.EAN13, segmentCollection, input, checkDigit);
        }
    }

    /// <summary>
    /// Five-digit addon; the set for each digit comes from a parity pattern chosen by a weighted
    /// sum of all five digits.
    /// </summary>
    internal class FiveDigitsAddonEncoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;

        static FiveDigitsAddonEncoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^\\d{5}$", 5);
        }

        public FiveDigitsAddonEncoder()
            : base(
                CheckDigitAlgorithm.None,
                Arrays.AsList(new CheckDigitAlgorithm[1]
                { 
                    CheckDigitAlgorithm.None
                }),
                _charset)
        { 
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            var buffer = Runtime.GetBytesForString(input);
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)char.GetNumericValue((char)buffer[i]);
            }

            // Weights the first, third and fifth digits by 3 and the others by 9, mod 10: for
            // 12345, (1+3+5)*3 + (2+4)*9 = 27 + 54 = 81, so verifValue is 1.
            int verifValue = (((buffer[0] + buffer[2] + buffer[4]) * 3 +
                (buffer[1] + buffer[3]) * 9)) % 10;
            // A start guard, five digits and four delineators fill ten slots: guard, digit,
            // delineator, digit, and so on, ending with a digit.
            var segments = new Segment[5 * 2];

            segments[0] = FamilyEanAndUpc.AddonGuardBar;
            // i walks the even slots; slot i holds the guard or a delineator and slot i + 1 holds
            // digit dataIndex.
            for (int i = 0, dataIndex = 0; i < 10; i += 2, dataIndex++)
            {
                if (i != 0)
                {
                    segments[i] = FamilyEanAndUpc.AddonDelineator;
                }

                // Reads bit 4 - dataIndex of the selected pattern, so the first digit uses bit 4
                // and the last uses bit 0; a clear bit means set 0.
                byte type = ((FamilyEanAndUpc.Verify5DigitAddon[verifValue] &
                    (1 << (5 - 1 - dataIndex))) == 0) ? (byte)0 : (byte)1;
                segments[i + 1] = FamilyEanAndUpc.GetDataSegment(type, buffer[dataIndex]);
            }

            return new PE.BarcodeLibrary.Encoders.Linear.LinearBarcodeModel(
                BarcodeType.Ext5, segments, input, null);
        }
    }

    /// <summary>
    /// Adds nothing to Ean13Encoder and encodes exactly as its base.
    /// </summary>
    public class Jan13Encoder : Ean13Encoder
    {
        public Jan13Encoder()
        {
        }
    }

    internal class TwoDigitsAddonEncoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;

        static TwoDigitsAddonEncoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^\\d{2}$", 2);
        }

        public TwoDigitsAddonEncoder()
            : base(
                CheckDigitAlgorithm.None,
                Arrays.AsList(new CheckDigitAlgorithm[1]
                { 
                    CheckDigitAlgorithm.None
                }),
                _charset)
        { 
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            // For a two-digit input the whole value, 0 to 99, drives the set choice below.
            byte code = byte.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
            var buffer = Runtime.GetBytesForString(input);
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)char.GetNumericValue((char)buffer[i]);
            }

            var segments = new Segment[4];

            segments[0] = FamilyEanAndUpc.AddonGuardBar;
            // code % 4 picks the pair of sets: 0 gives 0/0, 1 gives 0/1, 2 gives 1/0 and 3 gives
            // 1/1. For 34, 34 % 4 = 2, so the first digit uses set 1, and since 34 is even the
            // second uses set 0.
            byte type = ((code % 4) == 0 || (code % 4) == 1) ? (byte)0 : (byte)1;
            segments[1] = FamilyEanAndUpc.GetDataSegment(type, buffer[0]);
            segments[2] = FamilyEanAndUpc.AddonDelineator;
            type = (code % 2) == 0 ? (byte)0 : (byte)1;
            segments[3] = FamilyEanAndUpc.GetDataSegment(type, buffer[1]);

            return new PE.BarcodeLibrary.Encoders.Linear.LinearBarcodeModel(
                BarcodeType.Ext2, segments, input, null);
        }
    }
}

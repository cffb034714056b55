using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear.Gs1Databar
{
    /// <summary>
    /// GS1 DataBar Omnidirectional (ISO/IEC 24724): the GTIN (01) in 96 modules. The item number,
    /// taken with or without "(01)", is up to 13 digits, a shorter one padded with leading zeros
    /// as GTIN-8, -12 and -13 are; a 14th digit must be its GS1 mod 10 check digit, which the
    /// symbol does not carry. The 13 digits make two pairs of an outside and an inside symbol
    /// character, and their checksum picks the two finder patterns.
    /// </summary>
    internal sealed class Gs1DatabarEncoder : LinearEncoder
    {
        private const string _ai = "(01)";

        private static readonly IDictionary<string, int?> _charset = new Dictionary<string, int?>
        {
            { @"^(\(01\))?\d{1,14}$", null }
        };

        /// <summary>Outside characters (16 modules) and inside characters (15 modules), see <see cref="Gs1DatabarCharacters.Widths(int, int[][], int, bool, bool)"/>.</summary>
        private static readonly int[][] _outside =
        {
            new[] { 0, 12, 8, 161, 1 }, new[] { 161, 10, 6, 80, 10 }, new[] { 961, 8, 4, 31, 34 },
            new[] { 2015, 6, 3, 10, 70 }, new[] { 2715, 4, 1, 1, 126 }
        };
        private static readonly int[][] _inside =
        {
            new[] { 0, 5, 2, 4, 84 }, new[] { 336, 7, 4, 20, 35 }, new[] { 1036, 9, 6, 48, 10 }, new[] { 1516, 11, 8, 81, 1 }
        };

        /// <summary>The nine finder patterns, each read from the outside character inwards.</summary>
        private static readonly int[][] _finders =
        {
            new[] { 3, 8, 2, 1, 1 }, new[] { 3, 5, 5, 1, 1 }, new[] { 3, 3, 7, 1, 1 }, new[] { 3, 1, 9, 1, 1 }, new[] { 2, 7, 4, 1, 1 },
            new[] { 2, 5, 6, 1, 1 }, new[] { 2, 3, 8, 1, 1 }, new[] { 1, 5, 7, 1, 1 }, new[] { 1, 3, 9, 1, 1 }
        };

        private static readonly int[] _guard = { 1, 1 };

        public Gs1DatabarEncoder()
            : base(CheckDigitAlgorithm.None, new[] { CheckDigitAlgorithm.None }, _charset)
        {
        }

        /// <summary>Returns the 13 digits of the item number without its check digit.</summary>
        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            string digits = base.Validate(input);
            if (digits.StartsWith(_ai))
                digits = digits.Substring(_ai.Length);
            if (digits.Length == 14 && CheckDigitAlgorithmCollection.MOD10(digits.Substring(0, 13)) != digits.Substring(13))
                throw new ArgumentException("wrong GS1 check digit");
            return digits.Length == 14 ? digits.Substring(0, 13) : digits.PadLeft(13, '0');
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            // Without a composite component the value is the item number itself.
            long value = long.Parse(input, CultureInfo.InvariantCulture);
            int left = (int)(value / 4537077), right = (int)(value % 4537077);
            int[][] characters =
            {
                Gs1DatabarCharacters.Widths(left / 1597, _outside, 16, true, true),
                Gs1DatabarCharacters.Widths(left % 1597, _inside, 15, false, false),
                Gs1DatabarCharacters.Widths(right / 1597, _outside, 16, true, true),
                Gs1DatabarCharacters.Widths(right % 1597, _inside, 15, false, false)
            };

            // The elements weighted 3 to the power of their place, modulo 79; the two values the
            // finder patterns cannot show (8 and 72) are skipped.
            int checksum = 0, weight = 1;
            foreach (int width in characters.SelectMany(c => c))
            {
                checksum = (checksum + width * weight) % 79;
                weight = weight * 3 % 79;
            }
            if (checksum >= 8)
                checksum++;
            if (checksum >= 72)
                checksum++;

            // The right half mirrors the left: its outside character and finder read right to left,
            // as does the left inside character.
            var segments = Gs1DatabarCharacters.ToSegments(new (SegmentType, int[])[]
            {
                (SegmentType.Guard, _guard),
                (SegmentType.Data, characters[0]),
                (SegmentType.Guard, _finders[checksum / 9]),
                (SegmentType.Data, characters[1].Reverse().ToArray()),
                (SegmentType.Data, characters[3]),
                (SegmentType.Guard, _finders[checksum % 9].Reverse().ToArray()),
                (SegmentType.Data, characters[2].Reverse().ToArray()),
                (SegmentType.Guard, _guard)
            });

            return new LinearBarcodeModel(BarcodeType.GS1Databar, segments, _ai + input,
                CheckDigitAlgorithmCollection.MOD10(input));
        }
    }
}

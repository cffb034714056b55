using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.TwoDimensional.GS1DataMatrix;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear.Gs1Databar
{
    /// <summary>
    /// GS1 DataBar Expanded in one row (ISO/IEC 24724). Element strings written with their
    /// application identifiers in parentheses, "(01)...(10)...", are checked against the AI
    /// definitions and joined with an FNC1 after each variable length element; data without them
    /// is refused, as it holds no element string. A leading (01) is compacted (method
    /// 1), anything else goes in the general purpose numeric, alphanumeric and ISO/IEC 646 modes
    /// (method 00). The 12-bit symbol characters follow a check character, and the finder
    /// patterns between them tell their number.
    /// </summary>
    internal sealed class Gs1DatabarExpandedEncoder : LinearEncoder
    {
        private const char _fnc1 = '\u001D';
        private const string _alphanumericPunctuation = "*,-./";
        private const string _iso646Punctuation = "!\"%&'()*+,-./:;<=>?_ ";
        private const int _maxDataCharacters = 21;

        private static readonly IDictionary<string, int?> _charset = new Dictionary<string, int?>
        {
            { @"^[\x20-\x22\x25-\x3F\x41-\x5A\x5F\x61-\x7A]+$", null }
        };

        /// <summary>Symbol characters of 17 modules, see <see cref="Gs1DatabarCharacters.Widths(int, int[][], int, bool, bool)"/>.</summary>
        private static readonly int[][] _groups =
        {
            new[] { 0, 12, 7, 87, 4 }, new[] { 348, 10, 5, 52, 20 }, new[] { 1388, 8, 4, 30, 52 },
            new[] { 2948, 6, 3, 10, 104 }, new[] { 3988, 4, 1, 1, 204 }
        };

        /// <summary>The finder patterns A to F.</summary>
        private static readonly int[][] _finders =
        {
            new[] { 1, 8, 4, 1, 1 }, new[] { 3, 6, 4, 1, 1 }, new[] { 3, 4, 6, 1, 1 },
            new[] { 3, 2, 8, 1, 1 }, new[] { 2, 6, 5, 1, 1 }, new[] { 2, 2, 9, 1, 1 }
        };

        /// <summary>
        /// The finder patterns in the order of the pairs, for 2 to 11 pairs; a 2 after the letter
        /// reverses the pattern.
        /// </summary>
        private static readonly string[] _finderSequences =
        {
            "A1A2", "A1B2B1", "A1C2B1D2", "A1E2B1D2C1", "A1E2B1D2D1F2", "A1E2B1D2E1F2F1", "A1A2B1B2C1C2D1D2",
            "A1A2B1B2C1C2D1E2E1", "A1A2B1B2C1C2D1E2F1F2", "A1A2B1B2C1D2D1E2E1F2F1"
        };

        private static readonly int[] _guard = { 1, 1 };

        public Gs1DatabarExpandedEncoder()
            : base(CheckDigitAlgorithm.None, new[] { CheckDigitAlgorithm.None }, _charset)
        {
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            ToBits(input);
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            string bits = ToBits(input);
            var values = Enumerable.Range(0, bits.Length / 12).Select(i => Convert.ToInt32(bits.Substring(i * 12, 12), 2)).ToList();
            int count = values.Count + 1;
            string sequence = _finderSequences[(count + 1) / 2 - 2];

            // Each data character's elements are weighted by powers of 3 modulo 211, starting from
            // a row given by the finder pattern it stands beside and its side of it.
            int checksum = 0;
            for (int i = 1; i < count; i++)
            {
                int finder = sequence[i / 2 * 2] - 'A';
                int row = 4 * finder + (sequence[i / 2 * 2 + 1] == '2' ? 2 : 0) + i % 2 - 1;
                int weight = 1;
                for (int j = 0; j < 8 * row; j++)
                    weight = weight * 3 % 211;
                foreach (int width in Character(values[i - 1]))
                {
                    checksum = (checksum + width * weight) % 211;
                    weight = weight * 3 % 211;
                }
            }
            values.Insert(0, 211 * (count - 4) + checksum);

            // Pairs of a character, a finder pattern and a character read right to left.
            var parts = new List<(SegmentType, int[])> { (SegmentType.Guard, _guard) };
            for (int pair = 0; pair * 2 < count; pair++)
            {
                int[] finder = _finders[sequence[pair * 2] - 'A'];
                parts.Add((SegmentType.Data, Character(values[pair * 2])));
                parts.Add((SegmentType.Guard, sequence[pair * 2 + 1] == '2' ? finder.Reverse().ToArray() : finder));
                if (pair * 2 + 1 < count)
                    parts.Add((SegmentType.Data, Character(values[pair * 2 + 1]).Reverse().ToArray()));
            }
            parts.Add((SegmentType.Guard, _guard));

            return new LinearBarcodeModel(BarcodeType.Gs1DatabarExpanded, Gs1DatabarCharacters.ToSegments(parts), input, string.Empty);
        }

        private static int[] Character(int value) => Gs1DatabarCharacters.Widths(value, _groups, 17, true, false);

        /// <summary>The binary data of the symbol characters after the check character.</summary>
        private string ToBits(string input)
        {
            string data = ToElementStrings(base.Validate(input));
            bool gtin = data.StartsWith("01");

            // No composite component follows (linkage flag 0); the two bits after the method tell
            // the number of symbol characters, filled in at the end.
            var bits = new StringBuilder(gtin ? "01.." : "000..");
            int lengthField = bits.Length - 2;
            if (gtin)
            {
                // The first 13 digits of the GTIN, the check digit left out: one digit in 4 bits
                // and four groups of 3 in 10 bits.
                bits.Append(Binary(data[2] - '0', 4));
                for (int i = 3; i < 15; i += 3)
                    bits.Append(Binary(int.Parse(data.Substring(i, 3), CultureInfo.InvariantCulture), 10));
                data = data.Substring(16);
            }
            bool numeric = EncodeGeneralPurpose(data, bits);

            int characters = Math.Max(3, (bits.Length + 11) / 12);
            if (characters > _maxDataCharacters)
                throw new ArgumentException("input is too long for GS1 DataBar Expanded");
            // Padding: a latch out of numeric mode, then 00100 repeated.
            string pad = (numeric ? "0000" : string.Empty) + string.Concat(Enumerable.Repeat("00100", 51));
            bits.Append(pad, 0, characters * 12 - bits.Length);
            bits[lengthField] = (characters + 1) % 2 == 1 ? '1' : '0';
            bits[lengthField + 1] = characters + 1 > 14 ? '1' : '0';
            return bits.ToString();
        }

        /// <summary>
        /// The element strings without parentheses, an FNC1 after each variable length one that
        /// another follows. Each must be a known AI with data as it defines, a GTIN with its check
        /// digit.
        /// </summary>
        private static string ToElementStrings(string input)
        {
            string[] parts = Regex.Split(input, @"\((\d{2,4})\)");
            if (parts[0].Length != 0)
                throw new ArgumentException("input must begin with an application identifier");
            var data = new StringBuilder();
            bool fnc1 = false;
            for (int i = 1; i < parts.Length; i += 2)
            {
                var info = AIElementHelper.GetAiElementInfo(new Dictionary<string, string> { { parts[i], parts[i + 1] } }).SingleOrDefault();
                if (info == null || !info.IsDataValid || parts[i + 1].Length == 0)
                    throw new ArgumentException($"({parts[i]}){parts[i + 1]} is not a valid GS1 element string");
                if (info.AINumber == "01" && CheckDigitAlgorithmCollection.MOD10(info.AIData.Substring(0, 13)) != info.AIData.Substring(13))
                    throw new ArgumentException("wrong GS1 check digit");
                if (fnc1)
                    data.Append(_fnc1);
                data.Append(info.AINumber).Append(info.AIData);
                fnc1 = info.IsFNC1Needed;
            }
            return data.ToString();
        }

        /// <summary>
        /// The general purpose encodation. Numeric mode takes two digits (or a digit and an FNC1)
        /// in 7 bits; alphanumeric mode upper case letters and a few marks, ISO/IEC 646 mode the
        /// rest. A mode is left for numeric ahead of enough digits, and ISO/IEC 646 mode for
        /// alphanumeric ahead of enough characters that mode holds. Returns whether the data ends
        /// in numeric mode.
        /// </summary>
        private static bool EncodeGeneralPurpose(string data, StringBuilder bits)
        {
            char mode = 'N';
            for (int i = 0; i < data.Length;)
            {
                char c = data[i];
                if (mode == 'N')
                {
                    if (i + 1 < data.Length && IsNumeric(c) && IsNumeric(data[i + 1]) && (c != _fnc1 || data[i + 1] != _fnc1))
                    {
                        bits.Append(Binary(11 * Digit(c) + Digit(data[i + 1]) + 8, 7));
                        i += 2;
                    }
                    else if (i + 1 == data.Length && char.IsAsciiDigit(c))
                    {
                        // A last digit alone takes 4 bits where fewer than 7 would be left in the
                        // last symbol character, else it pairs with an FNC1.
                        int free = Math.Max(36, (bits.Length + 4 + 11) / 12 * 12) - bits.Length;
                        bits.Append(free >= 4 && free < 7 ? Binary(Digit(c) + 1, 4) : Binary(11 * Digit(c) + 18, 7));
                        i++;
                    }
                    else
                    {
                        bits.Append("0000");
                        mode = 'A';
                    }
                    continue;
                }

                if (c == _fnc1)
                {
                    // An FNC1 in alphanumeric or ISO/IEC 646 mode returns to numeric mode.
                    bits.Append("01111");
                    mode = 'N';
                    i++;
                    continue;
                }

                int digits = 0;
                while (i + digits < data.Length && IsNumeric(data[i + digits]))
                    digits++;
                string next = data.Substring(i, Math.Min(10, data.Length - i));
                bool alphanumeric = next.All(IsAlphanumeric);
                if (mode == 'A' ? digits >= 6 || digits >= 4 && i + digits == data.Length : digits >= 4 && alphanumeric)
                {
                    bits.Append("000");
                    mode = 'N';
                }
                else if (mode == 'A' ? !IsAlphanumeric(c) : alphanumeric && next.Length >= 5)
                {
                    bits.Append("00100");
                    mode = mode == 'A' ? 'I' : 'A';
                }
                else
                {
                    bits.Append(mode == 'A' ? Alphanumeric(c) : Iso646(c));
                    i++;
                }
            }
            return mode == 'N';
        }

        private static bool IsNumeric(char c) => char.IsAsciiDigit(c) || c == _fnc1;

        private static int Digit(char c) => c == _fnc1 ? 10 : c - '0';

        private static bool IsAlphanumeric(char c) => IsNumeric(c) || char.IsAsciiLetterUpper(c) || _alphanumericPunctuation.Contains(c);

        private static string Alphanumeric(char c)
        {
            if (char.IsAsciiDigit(c))
                return Binary(c - '0' + 5, 5);
            return char.IsAsciiLetterUpper(c) ? Binary(c - 'A' + 32, 6) : Binary(_alphanumericPunctuation.IndexOf(c) + 58, 6);
        }

        private static string Iso646(char c)
        {
            if (char.IsAsciiDigit(c))
                return Binary(c - '0' + 5, 5);
            if (char.IsAsciiLetterUpper(c))
                return Binary(c - 'A' + 64, 7);
            return char.IsAsciiLetterLower(c) ? Binary(c - 'a' + 90, 7) : Binary(_iso646Punctuation.IndexOf(c) + 232, 8);
        }

        private static string Binary(int value, int length) => Convert.ToString(value, 2).PadLeft(length, '0');
    }
}

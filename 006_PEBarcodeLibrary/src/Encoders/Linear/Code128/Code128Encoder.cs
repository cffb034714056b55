using System;
using System.Collections.Generic;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear.Code128
{
    /// <summary>
    /// Handles the encoding of the Linear Code128 barcode. Without a table prefix ({CODE128A},
    /// {CODE128B} or {CODE128C}) the code sets are chosen as the data goes: C for runs of digits,
    /// A for control characters, B otherwise. FNC1-FNC4 and the START/SWITCH escape characters are
    /// taken as the symbol characters they name. The check symbol is the weighted sum of the symbol
    /// values modulo 103; Code 128 always carries it, so it is added for None as well.
    /// </summary>
    internal sealed class Code128Encoder : LinearEncoder
    {
        /// <summary>
        /// Bar and space widths of the symbol values 0 to 105; each pattern is 11 modules long.
        /// </summary>
        private static readonly string[] _patterns =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232"
        };

        private const string _stopPattern = "2331112";

        internal const int StartA = 103;
        internal const int StartB = 104;
        internal const int StartC = 105;
        private const int CodeA = 101;
        private const int CodeB = 100;
        private const int CodeC = 99;
        private const int Fnc1 = 102;

        private const char Fnc1Char = (char)0xFF01;
        private const char Fnc2Char = (char)0xFF02;
        private const char Fnc3Char = (char)0xFF03;
        private const char Fnc4Char = (char)0xFF04;
        private const char StartAChar = (char)0xFF05;
        private const char StartCChar = (char)0xFF07;
        private const char SwitchAChar = (char)0xFF08;
        private const char SwitchCChar = (char)0xFF0A;

        public static IDictionary<string, int?> CHARSET;

        static Code128Encoder()
        {
            CHARSET = new Dictionary<string, int?>();
            CHARSET.Add(@"^[\x00-\x7F\uFF01-\uFF0A]+$", null);
        }

        public Code128Encoder()
            : base(CheckDigitAlgorithm.MOD103, new[] { CheckDigitAlgorithm.MOD103, CheckDigitAlgorithm.None }, CHARSET)
        {
        }

        /// <summary>
        /// Takes the escape sequences ({FNC1}, {STARTC}, ...) as their characters and checks that
        /// every character has a symbol in the table the prefix asks for (any table without one).
        /// </summary>
        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            var extractor = new Extractor();
            string data = extractor.Extract(input).ReplaceEscapeSequences();
            data.NullOrEmpty();
            Code128Table table = extractor.GetCode128Table();

            foreach (char c in data)
            {
                bool valid = IsFunction(c) || table switch
                {
                    Code128Table.A => c < 96,
                    Code128Table.B => c >= 32 && c < 128,
                    Code128Table.C => char.IsAsciiDigit(c),
                    _ => c < 128
                };
                if (!valid)
                    throw new ArgumentException("input contains invalid symbols");
            }

            if (table == Code128Table.C && data.Count(char.IsAsciiDigit) % 2 != 0)
                throw new ArgumentException("Code 128 table C encodes digits in pairs");

            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var extractor = new Extractor();
            string data = extractor.Extract(input).ReplaceEscapeSequences();
            Code128Table table = extractor.GetCode128Table();

            List<int> values = EncodeValues(data, table);

            // The check symbol: start value plus each symbol value times its position, modulo 103.
            string valueString = new string(values.Select(v => (char)v).ToArray());
            int check = (handle ?? new CheckDigitAlgorithmHandle(CheckDigitAlgorithmCollection.MOD103))(valueString)[0];
            values.Add(check);

            var segments = new List<Segment>();
            for (int i = 0; i < values.Count; i++)
            {
                var type = i == 0 ? SegmentType.Guard : SegmentType.Data;
                segments.Add(CreateSegment(type, _patterns[values[i]]));
            }
            segments.Add(CreateSegment(SegmentType.Guard, _stopPattern));

            string humanReadable = data.RemoveEscapeSequences();
            return new LinearBarcodeModel(BarcodeType.Code128, segments, humanReadable,
                check.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The symbol values of the data, beginning with the start value, without the check
        /// symbol and the stop pattern.
        /// </summary>
        internal static List<int> EncodeValues(string data, Code128Table table)
        {
            var values = new List<int>();
            int set;
            int pos = 0;

            if (data.Length > 0 && data[0] >= StartAChar && data[0] <= StartCChar)
            {
                set = data[0] - StartAChar;
                pos = 1;
            }
            else if (table != Code128Table.Auto)
            {
                set = (int)table - 1;
            }
            else
            {
                set = ChooseSet(data, 0, -1);
            }

            values.Add(StartA + set);

            while (pos < data.Length)
            {
                char c = data[pos];
                if (c >= SwitchAChar && c <= SwitchCChar)
                {
                    set = c - SwitchAChar;
                    values.Add(set == 0 ? CodeA : set == 1 ? CodeB : CodeC);
                    pos++;
                    continue;
                }

                if (table == Code128Table.Auto)
                {
                    int wanted = ChooseSet(data, pos, set);
                    if (wanted != set)
                    {
                        set = wanted;
                        values.Add(set == 0 ? CodeA : set == 1 ? CodeB : CodeC);
                    }
                }

                if (c == Fnc1Char)
                {
                    values.Add(Fnc1);
                    pos++;
                }
                else if (set == 2)
                {
                    values.Add((data[pos] - '0') * 10 + (data[pos + 1] - '0'));
                    pos += 2;
                }
                else
                {
                    values.Add(ValueInSet(c, set));
                    pos++;
                }
            }

            return values;
        }

        /// <summary>
        /// The code set for the data at <paramref name="pos"/>: C for four or more digits (two at
        /// the end of the data or already in C), A for a control character before any lower case
        /// letter, B otherwise; a set that can still take the character is kept.
        /// </summary>
        private static int ChooseSet(string data, int pos, int current)
        {
            // A leading FNC1 goes in any set, so the digits after it decide.
            int first = pos;
            while (first < data.Length && data[first] == Fnc1Char)
                first++;
            int digits = 0;
            while (first + digits < data.Length && char.IsAsciiDigit(data[first + digits]))
                digits++;

            if (current == 2 && (digits >= 2 || (pos < data.Length && data[pos] == Fnc1Char)))
                return 2;
            bool runToEnd = first + digits == data.Length;
            if (digits >= 4 && digits % 2 == 0 || digits >= 2 && digits % 2 == 0 && runToEnd && (current == -1 || digits >= 4))
                return 2;

            char c = pos < data.Length ? data[pos] : ' ';
            if (current == 0 && (c < 96 || IsFunction(c)))
                return 0;
            if (current == 1 && (c >= 32 || IsFunction(c)))
                return 1;

            for (int i = pos; i < data.Length; i++)
            {
                if (data[i] < 32)
                    return 0;
                if (data[i] >= 96 && data[i] < 128)
                    return 1;
            }
            return 1;
        }

        private static int ValueInSet(char c, int set)
        {
            switch (c)
            {
                case Fnc2Char: return 97;
                case Fnc3Char: return 96;
                case Fnc4Char: return set == 0 ? 101 : 100;
            }
            if (set == 0)
                return c < 32 ? c + 64 : c - 32;
            return c - 32;
        }

        private static bool IsFunction(char c)
        {
            return c >= Fnc1Char && c <= SwitchCChar;
        }

        /// <summary>
        /// A segment from bar/space widths: the first width is a bar, the modules alternate from
        /// there.
        /// </summary>
        private static Segment CreateSegment(SegmentType type, string widths)
        {
            uint mask = 0;
            int length = 0;
            bool bar = true;
            foreach (char w in widths)
            {
                for (int i = 0; i < w - '0'; i++)
                {
                    mask = (mask << 1) | (bar ? 1u : 0u);
                    length++;
                }
                bar = !bar;
            }
            return new Segment(type, (byte)length, mask);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using CymeNia.UDF;
using ZXing.PDF417;

namespace PE.BarcodeLibrary.Encoders.Stacked
{
    /// <summary>
    /// Handles the encoding of the MicroPDF417 barcode (ISO/IEC 24728). The option prefix gives
    /// the data columns ({ROWLEN=n}, 1 to 4); without it the extractor's default of 2 columns is
    /// asked. The symbol is the smallest of the asked columns that holds the data, or of more
    /// columns when those cannot; the other PDF417 options do not apply. The data is compacted as
    /// in PDF417 (text, byte and numeric compaction). The model has one row of modules for each
    /// MicroPDF417 row.
    /// </summary>
    public sealed class MicroPDF417Encoder : Encoder
    {
        /// <summary>
        /// The 34 symbol sizes, by columns and rows: columns, rows, error correction codewords,
        /// and the left, centre and right row address patterns of the first row.
        /// </summary>
        private static readonly int[][] Sizes =
        {
            new[] { 1, 11, 7, 1, 0, 9 }, new[] { 1, 14, 7, 8, 0, 8 }, new[] { 1, 17, 7, 36, 0, 36 },
            new[] { 1, 20, 8, 19, 0, 19 }, new[] { 1, 24, 8, 9, 0, 17 }, new[] { 1, 28, 8, 25, 0, 33 },
            new[] { 2, 8, 8, 1, 0, 1 }, new[] { 2, 11, 9, 1, 0, 9 }, new[] { 2, 14, 9, 8, 0, 8 },
            new[] { 2, 17, 10, 36, 0, 36 }, new[] { 2, 20, 11, 19, 0, 19 }, new[] { 2, 23, 13, 9, 0, 17 },
            new[] { 2, 26, 15, 27, 0, 35 },
            new[] { 3, 6, 12, 1, 1, 1 }, new[] { 3, 8, 14, 7, 7, 7 }, new[] { 3, 10, 16, 15, 15, 15 },
            new[] { 3, 12, 18, 25, 25, 25 }, new[] { 3, 15, 21, 37, 37, 37 }, new[] { 3, 20, 26, 1, 17, 33 },
            new[] { 3, 26, 32, 1, 9, 17 }, new[] { 3, 32, 38, 21, 29, 37 }, new[] { 3, 38, 44, 15, 31, 47 },
            new[] { 3, 44, 50, 1, 25, 49 },
            new[] { 4, 4, 8, 47, 19, 43 }, new[] { 4, 6, 12, 1, 1, 1 }, new[] { 4, 8, 14, 7, 7, 7 },
            new[] { 4, 10, 16, 15, 15, 15 }, new[] { 4, 12, 18, 25, 25, 25 }, new[] { 4, 15, 21, 37, 37, 37 },
            new[] { 4, 20, 26, 1, 17, 33 }, new[] { 4, 26, 32, 1, 9, 17 }, new[] { 4, 32, 38, 21, 29, 37 },
            new[] { 4, 38, 44, 15, 31, 47 }, new[] { 4, 44, 50, 1, 25, 49 }
        };

        /// <summary>
        /// The left and right row address patterns 1 to 52, as bar and space widths.
        /// </summary>
        private static readonly string[] SideRaps =
        {
            "221311", "311311", "312211", "222211", "213211", "214111", "223111", "313111", "322111", "412111",
            "421111", "331111", "241111", "232111", "231211", "321211", "411211", "411121", "411112", "321112",
            "312112", "311212", "311221", "311131", "311122", "311113", "221113", "221122", "221131", "221221",
            "222121", "312121", "321121", "231121", "231112", "222112", "213112", "212212", "212221", "212131",
            "212122", "212113", "211213", "211123", "211132", "211141", "211231", "211222", "211312", "211321",
            "211411", "212311"
        };

        /// <summary>
        /// The centre row address patterns 1 to 52, as bar and space widths.
        /// </summary>
        private static readonly string[] CentreRaps =
        {
            "112231", "121231", "122131", "131131", "131221", "132121", "141121", "141211", "142111", "133111",
            "132211", "131311", "122311", "123211", "124111", "115111", "114211", "114121", "123121", "123112",
            "122212", "122221", "121321", "121411", "112411", "113311", "113221", "113212", "113122", "122122",
            "131122", "131113", "122113", "113113", "112213", "112222", "112312", "112321", "111421", "111331",
            "111322", "111232", "111223", "111133", "111124", "111214", "112114", "121114", "121123", "121132",
            "112132", "112141"
        };

        /// <summary>
        /// The text compaction sub-mode tables: the index of a character is its value.
        /// </summary>
        private const string Alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Lower = "abcdefghijklmnopqrstuvwxyz";
        private const string Mixed = "0123456789&\r\t,:#-.$/+%*=^";
        private const string Punctuation = ";<>@[\\]_`~!\r\t,:\n-.$/\"|*()?{}'";
        private const int AlphaMode = 0, LowerMode = 1, MixedMode = 2, PunctuationMode = 3;
        private static readonly string[] SubModes = { Alpha, Lower, Mixed, Punctuation };

        /// <summary>
        /// The 17-module patterns of the PDF417 codewords, by cluster (0, 3, 6) and value.
        /// </summary>
        private static readonly int[][] Patterns = LoadPatterns();

        public MicroPDF417Encoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            var extractor = new Extractor();
            string data = extractor.Extract(input);
            data.NullOrEmpty();
            ChooseSize(Compact(data).Count, extractor.GetPDFRowLength());
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var extractor = new Extractor();
            string data = extractor.Extract(input);

            List<int> codewords = Compact(data);
            int[] size = ChooseSize(codewords.Count, extractor.GetPDFRowLength());
            int columns = size[0], rows = size[1], eccCount = size[2];
            while (codewords.Count < columns * rows - eccCount)
                codewords.Add(900);
            codewords.AddRange(ErrorCorrection(codewords, eccCount));

            var lines = new List<BitArray>();
            for (int r = 0; r < rows; r++)
            {
                var line = new BitArray(columns * 17 + (columns < 3 ? 21 : 31));
                int x = 0;
                int left = (size[3] - 1 + r) % 52;
                // The cluster follows the left row address pattern: 0, 3, 6 for patterns 1, 2, 3 and on.
                int[] patterns = Patterns[left % 3 * 3];
                AppendWidths(line, ref x, SideRaps[left]);
                for (int c = 0; c < columns; c++)
                {
                    if (columns > 2 && c == columns - 2)
                        AppendWidths(line, ref x, CentreRaps[(size[4] - 1 + r) % 52]);
                    int pattern = patterns[codewords[r * columns + c]];
                    for (int bit = 16; bit >= 0; bit--)
                        line[x++] = (pattern >> bit & 1) == 1;
                }
                AppendWidths(line, ref x, SideRaps[(size[5] - 1 + r) % 52]);
                // The stop pattern: one dark module.
                line[x] = true;
                lines.Add(line);
            }

            return new MatrixBarcodeModel(BarcodeType.MicroPDF417, lines, data);
        }

        /// <summary>
        /// The first size of the asked columns (or of more columns) whose data codewords hold the
        /// count.
        /// </summary>
        private static int[] ChooseSize(int count, int columns)
        {
            columns = Math.Max(1, Math.Min(4, columns));
            foreach (int[] size in Sizes)
            {
                if (size[0] >= columns && size[0] * size[1] - size[2] >= count)
                    return size;
            }
            throw new ArgumentException("The data does not fit in a MicroPDF417 symbol.");
        }

        /// <summary>
        /// The data codewords, each part in the compaction that suits it: 13 or more digits in
        /// numeric compaction, 5 or more text characters (or the text that ends the data) in text
        /// compaction, the rest in byte compaction (a lone byte within text by the byte shift 913).
        /// Each part begins with the latch of its compaction, the first one too.
        /// </summary>
        private static List<int> Compact(string data)
        {
            var codewords = new List<int>();
            int mode = 0, subMode = AlphaMode;
            for (int pos = 0; pos < data.Length;)
            {
                if (data[pos] > 255)
                    throw new ArgumentException("MicroPDF417 encodes ISO 8859-1 characters only.");

                int digits = DigitCount(data, pos);
                int text = TextCount(data, pos);
                if (digits >= 13)
                {
                    codewords.Add(mode = 902);
                    // Groups of 44 digits: "1" and the digits, as a number in base 900.
                    for (int i = pos; i < pos + digits; i += 44)
                    {
                        var value = System.Numerics.BigInteger.Parse("1" + data.Substring(i, Math.Min(44, pos + digits - i)));
                        int at = codewords.Count;
                        for (; value > 0; value /= 900)
                            codewords.Insert(at, (int)(value % 900));
                    }
                    pos += digits;
                }
                else if (text >= 5 || (text > 0 && pos + text == data.Length))
                {
                    if (mode != 900)
                    {
                        codewords.Add(mode = 900);
                        subMode = AlphaMode;
                    }
                    CompactText(data, pos, pos + text, ref subMode, codewords);
                    pos += text;
                }
                else
                {
                    int end = pos + 1;
                    while (end < data.Length && data[end] <= 255 && DigitCount(data, end) < 13 && TextCount(data, end) < 5)
                        end++;
                    if (end - pos == 1 && mode == 900)
                    {
                        codewords.Add(913);
                        codewords.Add(data[pos++]);
                        continue;
                    }

                    // Groups of 6 bytes as 5 codewords in base 900, the bytes left over one each.
                    codewords.Add(mode = (end - pos) % 6 == 0 ? 924 : 901);
                    for (; pos + 6 <= end; pos += 6)
                    {
                        long value = 0;
                        for (int i = pos; i < pos + 6; i++)
                            value = value * 256 + data[i];
                        int at = codewords.Count;
                        for (int i = 0; i < 5; i++, value /= 900)
                            codewords.Insert(at, (int)(value % 900));
                    }
                    for (; pos < end; pos++)
                        codewords.Add(data[pos]);
                }
            }
            return codewords;
        }

        /// <summary>
        /// Text values in pairs (30 times the first plus the second). Latches to another sub-mode,
        /// shifts for one upper case character within lower case or for punctuation that no mixed
        /// or punctuation character follows. An odd value count ends with 29.
        /// </summary>
        private static void CompactText(string data, int start, int end, ref int subMode, List<int> codewords)
        {
            var values = new List<int>();
            for (int i = start; i < end;)
            {
                char c = data[i];
                // Past the end a space is taken: no table string holds it.
                char next = i + 1 < end ? data[i + 1] : ' ';
                int index = SubModes[subMode].IndexOf(c);
                if (index >= 0 || (c == ' ' && subMode != PunctuationMode))
                {
                    values.Add(index >= 0 ? index : 26);
                    i++;
                }
                else if (subMode == PunctuationMode)
                {
                    values.Add(29);
                    subMode = AlphaMode;
                }
                else if (Alpha.IndexOf(c) >= 0 && subMode == LowerMode && Alpha.IndexOf(next) < 0)
                {
                    values.Add(27);
                    values.Add(Alpha.IndexOf(c));
                    i++;
                }
                else if (Alpha.IndexOf(c) >= 0)
                {
                    // From lower case by way of mixed.
                    if (subMode == LowerMode)
                        values.Add(28);
                    values.Add(28);
                    subMode = AlphaMode;
                }
                else if (Lower.IndexOf(c) >= 0)
                {
                    values.Add(27);
                    subMode = LowerMode;
                }
                else if (Punctuation.IndexOf(c) >= 0 && Mixed.IndexOf(next) < 0 && Punctuation.IndexOf(next) < 0)
                {
                    values.Add(29);
                    values.Add(Punctuation.IndexOf(c));
                    i++;
                }
                else if (Mixed.IndexOf(c) >= 0)
                {
                    values.Add(28);
                    subMode = MixedMode;
                }
                else if (Punctuation.IndexOf(next) >= 0)
                {
                    if (subMode != MixedMode)
                        values.Add(28);
                    values.Add(25);
                    subMode = PunctuationMode;
                }
                else
                {
                    values.Add(29);
                    values.Add(Punctuation.IndexOf(c));
                    i++;
                }
            }

            if (values.Count % 2 == 1)
            {
                // 29 is the latch to alpha in punctuation.
                values.Add(29);
                if (subMode == PunctuationMode)
                    subMode = AlphaMode;
            }
            for (int i = 0; i < values.Count; i += 2)
                codewords.Add(values[i] * 30 + values[i + 1]);
        }

        private static int DigitCount(string data, int pos)
        {
            int end = pos;
            while (end < data.Length && char.IsAsciiDigit(data[end]))
                end++;
            return end - pos;
        }

        /// <summary>
        /// The text characters from pos, up to 13 or more digits.
        /// </summary>
        private static int TextCount(string data, int pos)
        {
            int end = pos;
            while (end < data.Length && (data[end] == ' ' || (data[end] < 128 && Array.Exists(SubModes, s => s.IndexOf(data[end]) >= 0))))
            {
                if (DigitCount(data, end) >= 13)
                    break;
                end++;
            }
            return end - pos;
        }

        /// <summary>
        /// Reed-Solomon check codewords over GF(929): the remainder of the data (times x^count)
        /// divided by the generator (x - 3)(x - 3^2)...(x - 3^count), negated, highest first.
        /// </summary>
        private static int[] ErrorCorrection(List<int> data, int count)
        {
            var generator = new int[count + 1];
            generator[0] = 1;
            for (int i = 1, root = 3; i <= count; i++, root = root * 3 % 929)
            {
                for (int j = i; j >= 1; j--)
                    generator[j] = (generator[j] + 929 - root * generator[j - 1] % 929) % 929;
            }

            var remainder = new int[count];
            foreach (int codeword in data)
            {
                int factor = (codeword + remainder[0]) % 929;
                for (int j = 0; j < count; j++)
                    remainder[j] = ((j + 1 < count ? remainder[j + 1] : 0) + 929 - factor * generator[j + 1] % 929) % 929;
            }
            for (int j = 0; j < count; j++)
                remainder[j] = (929 - remainder[j]) % 929;
            return remainder;
        }

        /// <summary>
        /// Bars and spaces of the widths, beginning with a bar.
        /// </summary>
        private static void AppendWidths(BitArray line, ref int x, string widths)
        {
            for (int i = 0; i < widths.Length; i++)
            {
                for (int w = widths[i] - '0'; w > 0; w--)
                    line[x++] = i % 2 == 0;
            }
        }

        /// <summary>
        /// ZXing keeps the PDF417 codeword patterns (17 bits, a bar first) in its assembly's
        /// PDF417Common.SYMBOL_TABLE, with getCodeword for the value of each. The cluster of a
        /// pattern follows from its bar widths: (b1 - b2 + b3 - b4) mod 9.
        /// </summary>
        private static int[][] LoadPatterns()
        {
            Type common = typeof(PDF417Writer).Assembly.GetType("ZXing.PDF417.PDF417Common", true);
            var symbols = (int[])common.GetField("SYMBOL_TABLE").GetValue(null);
            var getCodeword = common.GetMethod("getCodeword");
            var patterns = new int[9][];
            for (int cluster = 0; cluster < 9; cluster += 3)
                patterns[cluster] = new int[929];

            foreach (int symbol in symbols)
            {
                var widths = new List<int>();
                for (int bit = 16, width = 0; bit >= 0; bit--)
                {
                    width++;
                    if (bit == 0 || (symbol >> bit & 1) != (symbol >> (bit - 1) & 1))
                    {
                        widths.Add(width);
                        width = 0;
                    }
                }
                int value = (int)getCodeword.Invoke(null, new object[] { (long)symbol });
                patterns[(widths[0] - widths[2] + widths[4] - widths[6] + 9) % 9][value] = symbol;
            }
            return patterns;
        }
    }
}

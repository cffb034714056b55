using System;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    /// <summary>
    /// Linear encoder to create code 11 barcode symbologie from input: the digits and '-', each
    /// three bars and two spaces of which one or two are wide, between the start and stop
    /// character, with a narrow space after each character.
    /// </summary>
    public class Code11Encoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;
        /// <summary>
        /// Wide elements of each character (bar, space, bar, space, bar; 1 for wide), indexed in
        /// the order of MOD11Chars: 0-9, then '-'.
        /// </summary>
        private static readonly int[] _widesTable =
        {
            0b00001, 0b10001, 0b01001, 0b11000, 0b00101, 0b10100, 0b01100, 0b00011, 0b10010, 0b10000, 0b00100
        };
        private static readonly Segment startGuard;
        private static readonly Segment stopGuard;

        static Code11Encoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^[\\d\\x2D]+$", null);
            // The start and stop character is 00110; the stop closes the symbol with no space after it.
            startGuard = new Segment(SegmentType.Guard, 6, 0b101010, 0b00110 << 1);
            stopGuard = new Segment(SegmentType.Guard, 5, 0b10101, 0b00110);
        }

        public Code11Encoder() : base(CheckDigitAlgorithm.None,
                                        Arrays.AsList(CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD11, CheckDigitAlgorithm.BIMOD11),
                                        _charset)
        {
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var checkChar = string.Empty;

            if (handle is not null)
            {
                try
                {
                    checkChar = handle(input);
                    // Past 10 data characters the check character C is followed by K.
                    if (checkChar.Length == 1 && input.Length > 10)
                        checkChar = CheckDigitAlgorithmCollection.BIMOD11(input);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(this.GetType(), ex, string.Empty, "Encode");
                }
            }

            IList<Segment> segments = new AList<Segment>();
            segments.AddItem(startGuard);
            foreach (char c in input + checkChar)
            {
                int idx = CheckDigitAlgorithmCollection.MOD11Chars.IndexOf(c);
                segments.AddItem(new Segment(SegmentType.Data, 6, 0b101010, _widesTable[idx] << 1));
            }
            segments.AddItem(stopGuard);

            return new LinearBarcodeModel(BarcodeType.Code11, segments, input, checkChar);
        }
    }
}

/*
 * Encodes Code 39. The static constructor builds a regex charset that accepts upper- and
 * lower-case letters, and a mask table indexed by each character's position in MOD43Chars. Encode
 * upper-cases the text, appends the check character from the handle if one is given, and passes
 * the result to CreateSegments. CreateSegments wraps the data segments in a guard segment at each
 * end. The human-readable text excludes the check character, which is passed to the model
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    /// <summary>
    /// Linear encoder to create code 39 barcode symbologie from input
    /// </summary>
    public class Code39Encoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;
        private static readonly int[] _widesTable;
        private static readonly Segment guard;

        static Code39Encoder()
        {
            _charset = new Dictionary<string, int?>();
            // Each character's position in CheckDigitAlgorithmCollection.MOD43Chars selects its
            // mask here, so the order of this table must match that string.
            _widesTable = new int[]{104, 578, 194, 704, 98, 608, 224, 74, 584, 200,
                                    530, 146, 656, 50, 560, 176, 26, 536, 152, 56,
                                    518, 134, 644, 38, 548, 164, 14, 524, 140, 44,  // 0-9 A-Z
                                    770, 386, 896, 290, 800, 416, 266, 776, 392, 336,
                                    324, 276, 84, 296};                             // -.SPACE$/+%
            // The guard uses the last mask, index 43, and the same parameters as a data segment.
            guard = new Segment(SegmentType.Guard, 10, 682, _widesTable[43]);
            _charset.Add("^[A-Za-z\\d\\x20\\x24\\x25\\x2B\\x2D\\x2E\\x2F]+$", null);
        }

        public Code39Encoder() : base(CheckDigitAlgorithm.None, 
                                        Arrays.AsList(CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD43),
                                        _charset)
        {
        }

        internal override BarcodeModel Encode(string rawInput, CheckDigitAlgorithmHandle handle)
        {
            string sampleToUpper = rawInput.ToUpper();
            var checkChar = string.Empty;
            var humanReadableInput = sampleToUpper;

            // If the handle throws, the error is logged and checkChar stays empty, so the barcode
            // is built without a check character.
            if (handle is not null)
            {
                try{
                    sampleToUpper += (checkChar = handle(sampleToUpper));
                }catch(Exception ex){
                    ProxyLogger.Instance.Error(this.GetType(), ex, string.Empty, "Encode");
                }
            } 

            IList<Segment> segments = CreateSegments(sampleToUpper);
            
            return new LinearBarcodeModel(BarcodeType.Code39, segments, humanReadableInput, checkChar);
        }

        /// <summary>
        /// This is public and static because Code39FullAsciiEncoder reuses it. "AB" yields four
        /// segments: guard, A, B, guard.
        /// </summary>
        public static IList<Segment> CreateSegments(string input)
        {
            IList<Segment> segments = new AList<Segment>();
            segments.AddItem(guard);
            
            char[] charArray = input.ToCharArray();

            foreach(char c in charArray)
            {
                // The input must already be upper case and contain only MOD43 characters. Any
                // other character gives index -1, and the array access below throws.
                int idx = CheckDigitAlgorithmCollection.MOD43Chars.IndexOf(c);
                segments.AddItem(new Segment(SegmentType.Data, 10, 682, _widesTable[idx]));
            }
            
            segments.AddItem(guard);

            return segments;
        }
    }
}

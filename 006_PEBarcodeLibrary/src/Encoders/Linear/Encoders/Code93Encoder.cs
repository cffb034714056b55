/*
 * Encodes Code 93. Encode upper-cases the input and appends the check string produced by the
 * handle; the default algorithm is BIMOD47. EncodeSegments then emits a start guard, one data
 * segment per character and a stop guard. Each data mask is chosen by the character's position in
 * MOD47Chars, and the last table slots hold the four shift characters that can appear only in
 * check output.
 */
using System;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders {
    public class Code93Encoder : LinearEncoder{
        /// <summary>
        /// This table has 47 entries, and position N must correspond to position N in
        /// CheckDigitAlgorithmCollection.MOD47Chars.
        /// </summary>
        internal static readonly uint[] masksTable = {
            276, 328, 324, 322, 296, 292, 290, 336, 274, 266, // 0-9
            424, 420, 418, 404, 402, 394, 360, 356, 354, 308, // A-J
            282, 344, 332, 326, 300, 278, 436, 434, 428, 422, // K-T
            406, 410, 364, 358, 310, 314, 302, 468, 466, 458, // U-Z,-,.,SPACE,$
            366, 374, 430, 294, 474, 470, 306, // /,+,% and the four shift characters
        };

        /// <summary>
        /// The start and stop guards have different parameters, so they cannot be swapped.
        /// </summary>
        public static readonly Segment StartGuard = new Segment(SegmentType.Guard, 9, 350);
        public static readonly  Segment StopGuard = new Segment(SegmentType.Guard, 10, 701);

        public static IDictionary<string, int?> CHARSET;

        static Code93Encoder(){
            CHARSET = new Dictionary<string, int?>();
            // Unlike the Code 39 pattern, this one has no lower-case range, so lower-case letters
            // fail the base Validate.
            CHARSET.Add("^[A-Z\\d\\x20\\x24\\x25\\x2B\\x2D\\x2E\\x2F]+$", null);
        }

        /// <summary>
        /// None is not in the supported list, so every Code 93 barcode from this encoder carries a
        /// check string from BIMOD47 or MOD47.
        /// </summary>
        public Code93Encoder() : base(
            CheckDigitAlgorithm.BIMOD47, 
            Arrays.AsList(CheckDigitAlgorithm.BIMOD47, CheckDigitAlgorithm.MOD47),
            CHARSET
            )
        {            
        }

        internal override BarcodeModel Encode(string inputValue, CheckDigitAlgorithmHandle handle) {
            string sampleToUpper = inputValue.ToUpper();
            string checkChar = string.Empty;
            string humanReadableInput = sampleToUpper;

            if(handle is not null){

                try{
                    // If the handle throws, the error is logged and the barcode has no check
                    // characters.
                    sampleToUpper += (checkChar = handle(sampleToUpper));
            }catch(Exception ex){
                    ProxyLogger.Instance.Error(this.GetType(), ex, string.Empty, "Encode");
                }
            }

			IList<Segment> segments = EncodeSegments(sampleToUpper);
        
            return new LinearBarcodeModel(BarcodeType.Code93, segments, humanReadableInput, checkChar);
        }

        public static IList<Segment> EncodeSegments(string inputValue){
            
            IList<Segment> segments = new AList<Segment>();
            segments.AddItem(StartGuard);

            char[] chars = inputValue.ToCharArray();

            foreach(char c in chars){
                // A character missing from MOD47Chars gives index -1, and the table access throws.
                // For example, "AB" yields four segments.
                int idx = CheckDigitAlgorithmCollection.MOD47Chars.IndexOf(c);
                segments.AddItem(new Segment(SegmentType.Data, 9, masksTable[idx]));
            }
            segments.AddItem(StopGuard);

            return segments;
        }
    }
}

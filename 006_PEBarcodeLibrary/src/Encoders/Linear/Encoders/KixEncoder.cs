using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    /// <summary>
    /// Linear encoder to create the KIX code of the Dutch post (Dutch_post): a 4-state code of A-Z
    /// and 0-9 with no start, stop or check character. Each character is four bars, two of which
    /// reach up and two down from the tracker; a bar's height carries 1 when it reaches up and 2
    /// when it reaches down, so 0 is a tracker and 3 a full bar.
    /// </summary>
    public class KixEncoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;
        /// <summary>
        /// The characters in rows of six: the row gives the bars that reach up, the place in the
        /// row the bars that reach down, both from the patterns below.
        /// </summary>
        private const string _chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// The two of four bars (the first bar the highest bit) that reach up or down, in order.
        /// </summary>
        private static readonly int[] _patterns = { 0b0011, 0b0101, 0b0110, 0b1001, 0b1010, 0b1100 };
        private static readonly Segment gap = new Segment(SegmentType.Data, 1, 0);

        static KixEncoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^[A-Z\\d]+$", null);
        }

        public KixEncoder() : base(CheckDigitAlgorithm.None,
                                    Arrays.AsList(CheckDigitAlgorithm.None),
                                    _charset)
        {
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            IList<Segment> segments = new AList<Segment>();
            foreach (char c in input)
            {
                int idx = _chars.IndexOf(c);
                int up = _patterns[idx / 6];
                int down = _patterns[idx % 6];
                for (int bar = 3; bar >= 0; bar--)
                {
                    int height = ((up >> bar) & 1) | (((down >> bar) & 1) << 1);
                    if (segments.Count > 0)
                        segments.AddItem(gap);
                    segments.AddItem(new Segment(SegmentType.Data, 1, 1, 0, height));
                }
            }

            return new LinearBarcodeModel(BarcodeType.Dutch_post, segments, input, string.Empty);
        }
    }
}

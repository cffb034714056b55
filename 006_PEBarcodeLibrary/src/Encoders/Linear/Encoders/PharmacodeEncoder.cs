using System;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    /// <summary>
    /// Linear encoder to create one-track Pharmacode from a number of 3 to 131070: read from the
    /// right, a narrow bar at place i is worth 2^i and a wide bar 2^(i+1). Narrow bar, space and
    /// wide bar are one, two and three modules wide.
    /// </summary>
    public class PharmacodeEncoder : LinearEncoder
    {
        private static readonly IDictionary<string, int?> _charset;
        private static readonly Segment narrowBar = new Segment(SegmentType.Data, 1, 0b1);
        private static readonly Segment wideBar = new Segment(SegmentType.Data, 3, 0b111);
        private static readonly Segment space = new Segment(SegmentType.Data, 2, 0b00);

        static PharmacodeEncoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^\\d+$", null);
        }

        public PharmacodeEncoder() : base(CheckDigitAlgorithm.None,
                                            Arrays.AsList(CheckDigitAlgorithm.None),
                                            _charset)
        {
        }

        internal override string Validate(string input)
        {
            string value = base.Validate(input);
            if (!int.TryParse(value, out int number) || number < 3 || number > 131070)
                throw new ArgumentException("input must be a number from 3 to 131070");
            return value;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            // The bars come out from the right: an even rest takes a wide bar, an odd one a narrow bar.
            var bars = new List<Segment>();
            int rest = int.Parse(input);
            while (rest > 0)
            {
                bool wide = rest % 2 == 0;
                bars.Insert(0, wide ? wideBar : narrowBar);
                rest = (rest - (wide ? 2 : 1)) / 2;
            }

            IList<Segment> segments = new AList<Segment>();
            foreach (Segment bar in bars)
            {
                if (segments.Count > 0)
                    segments.AddItem(space);
                segments.AddItem(bar);
            }

            return new LinearBarcodeModel(BarcodeType.PharmaCode, segments, input, string.Empty);
        }
    }
}

/*
 * Builds the segment list for Interleaved 2 of 5: a start guard, one data segment per digit pair
 * and an end guard. The first digit of each pair supplies the bar bits and the second supplies the
 * space bits, interleaved into one ten-bit pattern. The input must contain only digits and have an
 * even length; otherwise indexing past the end or with -1 throws. QuitZone is kept separate so
 * callers can put it around the whole symbol.
 */
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Twooffive
{
    /// <summary>
    /// Base encoding of Discrete 2 of 5, Interleaved 2 of 5 and Standard 2 of 5 barcodes
    /// </summary>
    public class Family2of5
    {
        public enum Bearer
        {
            None, BearerBars, BearerBox
        }

        /// <summary>
        /// Indexed by digit value 0–9; each entry fits in five bits.
        /// </summary>
        public static readonly byte[] wideTable = { 6, 17, 9, 24, 5, 20, 12, 3, 18, 10 };
        public static readonly Segment StartGuard = new Segment(SegmentType.Guard, 4, 10);
        public static readonly Segment EndGuard = new Segment(SegmentType.Guard, 3, 5, 4);
        public static readonly Segment QuitZone = new Segment(SegmentType.Guard, 20, 0);

        public static List<Segment> EncodeInterleave2of5(string input)
        {
            List<Segment> segments = new AList<Segment>();
            segments.AddItem(StartGuard);

            char[] digits = input.ToCharArray();

            for(int i=0; i<digits.Length; i+=2)
            {
                int digit = (int)char.GetNumericValue(digits[i]);
                byte bars = wideTable[digit];

                digit = (int)char.GetNumericValue(digits[i+1]);
                byte spaces = wideTable[digit];

                int widePattern = 0;
                for (int bit = 0; bit < 5; bit++)
                {
                    int mask = 1 << bit;
                    // Bar bit b moves to odd position 2b+1 and space bit b to even position 2b.
                    // For "12", 17 (bits 0 and 4) gives 2+512 and 9 (bits 0 and 3) gives 1+64, so
                    // widePattern is 579.
                    widePattern |= ((bars & mask) == 0 ? 0 : 1) << ((bit * 2) + 1);
                    widePattern |= ((spaces & mask) == 0 ? 0 : 1) << (bit * 2);
                }
                Segment seg = new Segment(SegmentType.Data, 10, 682, widePattern);
                segments.AddItem(seg);
            }
            segments.AddItem(EndGuard);
            return segments;
        }
    }
}

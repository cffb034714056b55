using System.Collections.Generic;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;

namespace PE.BarcodeLibrary.Encoders.Linear.Gs1Databar
{
    /// <summary>
    /// The symbol characters of the GS1 DataBar family (ISO/IEC 24724): a value becomes eight
    /// element widths, four odd and four even, each set a combination of modules chosen by its
    /// rank among all combinations.
    /// </summary>
    internal static class Gs1DatabarCharacters
    {
        /// <summary>
        /// The element widths of a symbol character, odd and even elements alternating. Each row
        /// of <paramref name="groups"/> is a group of values: its first value, odd modules, widest
        /// odd element, odd combinations, even combinations. The odd elements take the quotient of
        /// the value by the even combinations, or the remainder by the odd ones; the odd and even
        /// elements differ in whether a set without a one-module element may be used.
        /// </summary>
        internal static int[] Widths(int value, int[][] groups, int modules, bool oddIsQuotient, bool oddWithoutNarrow)
        {
            int[] group = groups.Last(g => g[0] <= value);
            value -= group[0];
            int oddValue = oddIsQuotient ? value / group[4] : value % group[3];
            int evenValue = oddIsQuotient ? value % group[4] : value / group[3];
            int[] odd = Widths(oddValue, group[1], group[2], oddWithoutNarrow);
            int[] even = Widths(evenValue, modules - group[1], 9 - group[2], !oddWithoutNarrow);
            return Enumerable.Range(0, 8).Select(i => i % 2 == 0 ? odd[i / 2] : even[i / 2]).ToArray();
        }

        /// <summary>
        /// The <paramref name="value"/>-th set of four element widths of <paramref name="modules"/>
        /// modules in all, none wider than <paramref name="widest"/>, counted with the first
        /// element growing slowest; unless <paramref name="withoutNarrow"/>, sets without a
        /// one-module element are left out.
        /// </summary>
        private static int[] Widths(int value, int modules, int widest, bool withoutNarrow)
        {
            const int elements = 4;
            var widths = new int[elements];
            bool narrowSeen = false;
            for (int e = 0; e < elements - 1; e++)
            {
                int rest = elements - e - 1;
                int width = 1;
                int count;
                while (true)
                {
                    // The sets whose element e is this wide: the other elements share the rest.
                    count = Combinations(modules - width - 1, rest - 1);
                    if (!withoutNarrow && !narrowSeen && width > 1 && modules - width - rest >= rest)
                        count -= Combinations(modules - width - rest - 1, rest - 1);
                    if (rest > 1)
                    {
                        // Sets where one of the remaining elements is wider than allowed.
                        int tooWide = 0;
                        for (int w = modules - width - (rest - 1); w > widest; w--)
                            tooWide += Combinations(modules - width - w - 1, rest - 2);
                        count -= tooWide * rest;
                    }
                    else if (modules - width > widest)
                    {
                        count--;
                    }
                    if (value < count)
                        break;
                    value -= count;
                    width++;
                }
                narrowSeen |= width == 1;
                widths[e] = width;
                modules -= width;
            }
            widths[elements - 1] = modules;
            return widths;
        }

        private static int Combinations(int n, int r)
        {
            if (r < 0 || r > n)
                return 0;
            long result = 1;
            for (int i = 1; i <= r; i++)
                result = result * (n - r + i) / i;
            return (int)result;
        }

        /// <summary>
        /// Segments of one module a block from element widths, the first element of the symbol a
        /// space and bars and spaces alternating from there.
        /// </summary>
        internal static IList<Segment> ToSegments(IEnumerable<(SegmentType Type, int[] Widths)> parts)
        {
            var segments = new List<Segment>();
            bool bar = false;
            foreach (var part in parts)
            {
                uint mask = 0;
                int length = 0;
                foreach (int width in part.Widths)
                {
                    for (int i = 0; i < width; i++, length++)
                        mask = (mask << 1) | (bar ? 1u : 0u);
                    bar = !bar;
                }
                segments.Add(new Segment(part.Type, (byte)length, mask));
            }
            return segments;
        }
    }
}

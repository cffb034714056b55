/*
 * Finds each start position of a search string in a rich text entity's text, scanning it from left
 * to right.
 */
using System;
using System.Collections.Generic;

namespace CymeNia.UDF.Extensions
{
    public static class RichTextEntityExtensions
    {
        /// <summary>
        /// The positions in the entity's text where <paramref name="value"/> starts, matches not
        /// overlapping.
        /// </summary>
        public static List<int> IndicesOf(this RichTextEntity entity, string value, bool matchCase)
        {
            var indices = new List<int>();
            string text = entity.Value.Text;
            // Both choices compare character codes ordinally, so no culture rules apply.
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            int index = text.IndexOf(value, 0, comparison);
            while (index >= 0)
            {
                indices.Add(index);
                // Resuming after the whole match keeps matches from overlapping: "aa" in "aaaa"
                // gives 0 and 2, not 0, 1 and 2.
                index = text.IndexOf(value, index + value.Length, comparison);
            }

            return indices;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
    public static class LabelContentExtensions
    {
        /// <summary>
        /// The highest label number among the labels, or -1 when there are none.
        /// </summary>
        public static int MaxLabelNumber(this IEnumerable<LabelContent> contents)
        {
            return contents.Select(c => c.LabelNumber).DefaultIfEmpty(-1).Max();
        }
    }
}

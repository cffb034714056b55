/*
 * Sorts related parts so that those whose name ends in a two-character hyphen-separated segment
 * come first, with null entries placed ahead of all others.
 */
using System;
using System.Linq;
using CymeNia.LabelPartsDB;

namespace BelneNor.Helpers
{
	class PipemarkerAndArrowTapeRelatedPartSortComparer : System.Collections.Generic.Comparer<RelatedPart>
	{
		public override int Compare(RelatedPart relatedPart1, RelatedPart relatedPart2)
		{
			//-1 means relatedPart1 Appears before relatedPart2 in the array.
			//0 means else
			//1 means relatedPart1 Appears after relatedPart2 in the array.
			if (relatedPart1 == null && relatedPart2 == null)
			{
				return 0;
			}
			if (relatedPart1 == null)
			{
				return -1;
			}
			if (relatedPart2 == null)
			{
				return 1;
			}

			// For example, "AB-123-XY" splits to a last segment "XY" (length 2), while "AB-123"
			// ends in "123" (length 3).
			var split1 = relatedPart1.PartName.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
			var split2 = relatedPart2.PartName.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
			// Parts in the same group compare as equal, so this comparer does not order parts
			// within a group.
			if ((split1.Last().Length == 2 && split2.Last().Length == 2)
			    || (split1.Last().Length != 2 && split2.Last().Length != 2))
			{
				return 0;
			}

			// With the names above, "AB-123-XY" sorts before "AB-123".
			return split1.Last().Length == 2 ? -1 : 1;
		}
	}
}

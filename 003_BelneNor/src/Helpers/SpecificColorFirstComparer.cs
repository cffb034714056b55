using System.Collections;
using System.Drawing;
using Color = System.Drawing.Color;

namespace BelneNor.Helpers;

/// <summary>
/// Sorts one chosen color ahead of all others and treats every other color as equal.
/// </summary>
internal class SpecificColorFirstComparer : Comparer<Color>
{
    public Color FirstColor { get; }

    public SpecificColorFirstComparer(Color firstColor)
    {
        FirstColor = firstColor;
    }

    public override int Compare(Color x, Color y)
    {
        if (x == y)
        {
            return 0;
        }

        // This means the "FirstColor" is always first, and all other colors are equivalent
        if (x == FirstColor)
        {
            return -1;
        }

        if (y == FirstColor)
        {
            return 1;
        }

        // Any two colors other than FirstColor compare as equal, so their relative order depends
        // on the sort algorithm.
        return 0;
    }
}

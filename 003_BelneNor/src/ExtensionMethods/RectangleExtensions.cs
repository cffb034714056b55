using PE.LabelEditor.Mobile.ExtensionMethods;
using System.Drawing;
using SizeF = System.Drawing.SizeF;

namespace BelneNor.ExtensionMethods;

/// <summary>Contains extensions to the <see cref="RectangleF"/> struct.</summary>
public static class RectangleExtensions
{
    /// <summary>
    /// Converts a rectangle defined in inches to screen dots.
    /// </summary>
    /// <param name="original">The rectangle to convert, defined in inches.</param>
    /// <returns>The equivalent rectangle in screen dots.</returns>
    public static RectangleF GetRotatedBoundsInScreenDots(this RectangleF original)
    {
        // The size is copied unchanged before conversion; true is passed through to the
        // conversion.
        return new RectangleF(original.Location, new SizeF((float)original.Width, (float)original.Height)).InchesToScreenDots(true);
    }

    /// <summary>
    /// For quality sake, this method shrinks each side of the bounds by 1/64, 1/32 or 1/16 inch, depending on the smaller dimension.
    /// </summary>
    public static RectangleF DeflateEntityBounds(this RectangleF bounds)
    {
        // Bounds are in inches; the smaller side picks the margin, so a 1.5 by 3 inch rectangle
        // loses 1/32 inch on every side.
        var min = Math.Min(bounds.Width, bounds.Height);
        double hv;
        if (min < 1) // 1/64th of an inch
            hv = 1.0 / 64.0;
        else if (min < 2) // 1/32nd of an inch
            hv = 1.0 / 32.0;
        else
            hv = 1.0 / 16.0;

        // Inflate with a negative amount shrinks each side, so width and height each drop by twice
        // the amount.
        bounds.Inflate((float)-hv, (float)-hv);
        return bounds;
    }
}

using System.Drawing;

namespace CymeNia.Common.ExtensionMethods;

/// <summary>
/// Geometry of label rectangles. Label coordinates are inches; dots are the device independent
/// units the renderers and fonts work in, 96 to the inch.
/// </summary>
public static class RectangleExtensions
{
    private const double DotsPerInch = 96.0;

    /// <summary>
    /// The rectangle spanned by two opposite corners, given in any order.
    /// </summary>
    public static RectangleF CreateFromPoints(PointF point1, PointF point2)
    {
        float left = Math.Min(point1.X, point2.X);
        float top = Math.Min(point1.Y, point2.Y);
        return new RectangleF(left, top, Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y));
    }

    /// <summary>
    /// A rectangle of the size at the origin.
    /// </summary>
    public static RectangleF CreateFromSize(this SizeF size)
    {
        return new RectangleF(PointF.Empty, size);
    }

    /// <summary>
    /// Whether the two rectangles have the same position and size once each is rounded to
    /// <paramref name="decimals"/> decimal places.
    /// </summary>
    public static bool AreEqual(RectangleF first, RectangleF second, int decimals)
    {
        return Math.Round(first.X, decimals) == Math.Round(second.X, decimals)
            && Math.Round(first.Y, decimals) == Math.Round(second.Y, decimals)
            && Math.Round(first.Width, decimals) == Math.Round(second.Width, decimals)
            && Math.Round(first.Height, decimals) == Math.Round(second.Height, decimals);
    }

    /// <summary>
    /// The rectangle with its position and size each rounded to <paramref name="digits"/> decimal places.
    /// </summary>
    public static RectangleF Round(this RectangleF rect, int digits)
    {
        return new RectangleF(rect.X.Round(digits), rect.Y.Round(digits), rect.Width.Round(digits), rect.Height.Round(digits));
    }

    public static PointF TopRight(this RectangleF rect)
    {
        return new PointF(rect.Right, rect.Top);
    }

    public static PointF BottomLeft(this RectangleF rect)
    {
        return new PointF(rect.Left, rect.Bottom);
    }

    public static PointF BottomRight(this RectangleF rect)
    {
        return new PointF(rect.Right, rect.Bottom);
    }

    public static PointF MiddleTop(this RectangleF rect)
    {
        return new PointF(rect.Left + rect.Width / 2f, rect.Top);
    }

    public static PointF MiddleBottom(this RectangleF rect)
    {
        return new PointF(rect.Left + rect.Width / 2f, rect.Bottom);
    }

    public static PointF MiddleLeft(this RectangleF rect)
    {
        return new PointF(rect.Left, rect.Top + rect.Height / 2f);
    }

    public static PointF MiddleRight(this RectangleF rect)
    {
        return new PointF(rect.Right, rect.Top + rect.Height / 2f);
    }

    public static RectangleF DotsToInches(this RectangleF rect)
    {
        return new RectangleF((float)(rect.X / DotsPerInch), (float)(rect.Y / DotsPerInch),
            (float)(rect.Width / DotsPerInch), (float)(rect.Height / DotsPerInch));
    }

    /// <summary>
    /// Whether <paramref name="inner"/> lies inside the rectangle once both are rounded to
    /// <paramref name="digits"/> decimals, so that float noise at the edges does not count.
    /// </summary>
    public static bool ContainsWithRound(this RectangleF rect, RectangleF inner, int digits = 2)
    {
        return Math.Round(inner.Left, digits) >= Math.Round(rect.Left, digits)
            && Math.Round(inner.Top, digits) >= Math.Round(rect.Top, digits)
            && Math.Round(inner.Right, digits) <= Math.Round(rect.Right, digits)
            && Math.Round(inner.Bottom, digits) <= Math.Round(rect.Bottom, digits);
    }

    /// <summary>
    /// Multiplies position and size by the factors (a scale about the origin).
    /// </summary>
    public static RectangleF Scale(this RectangleF rect, double scaleX, double scaleY)
    {
        return new RectangleF((float)(rect.X * scaleX), (float)(rect.Y * scaleY),
            (float)(rect.Width * scaleX), (float)(rect.Height * scaleY));
    }

    public static RectangleF InchesToDots(this RectangleF rect)
    {
        return new RectangleF((float)(rect.X * DotsPerInch), (float)(rect.Y * DotsPerInch),
            (float)(rect.Width * DotsPerInch), (float)(rect.Height * DotsPerInch));
    }

    /// <summary>
    /// Grows the rectangle by <paramref name="amount"/> on every side about its centre (shrinks it
    /// for a negative amount): 1 x 1 expanded by 0.1 is 1.2 x 1.2, 0.1 further up and left.
    /// </summary>
    public static RectangleF ExpandCentered(this RectangleF rect, double amount)
    {
        return new RectangleF((float)(rect.X - amount), (float)(rect.Y - amount),
            (float)(rect.Width + 2 * amount), (float)(rect.Height + 2 * amount));
    }

    public static PointF GetCenter(this RectangleF rect)
    {
        return new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
    }

    /// <summary>
    /// Turns the rectangle by <paramref name="angle"/> degrees (clockwise, as on the label, where y
    /// grows downwards) about <paramref name="center"/> and returns the axis-aligned rectangle that
    /// bounds the turned corners.
    /// </summary>
    public static RectangleF Rotate(this RectangleF rect, PointF center, double angle)
    {
        double radians = angle * Math.PI / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);

        PointF[] corners =
        {
            new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top),
            new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom)
        };

        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        foreach (PointF corner in corners)
        {
            double dx = corner.X - center.X;
            double dy = corner.Y - center.Y;
            double x = center.X + dx * cos - dy * sin;
            double y = center.Y + dx * sin + dy * cos;
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            maxX = Math.Max(maxX, x);
            maxY = Math.Max(maxY, y);
        }

        return new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
    }
}

using System.Drawing;

namespace CymeNia.Common.ExtensionMethods;

public static class PointFExtensions
{
    /// <summary>
    /// The point moved by the offsets (the point itself is a value and stays as it is).
    /// </summary>
    public static PointF Offset(this PointF point, double dx, double dy)
    {
        return new PointF((float)(point.X + dx), (float)(point.Y + dy));
    }

    public static PointF InchesToDots(this PointF point)
    {
        return new PointF(point.X.InchesToDots(), point.Y.InchesToDots());
    }

    public static PointF DotsToInches(this PointF point)
    {
        return new PointF((float)((double)point.X).DotsToInches(), (float)((double)point.Y).DotsToInches());
    }

    /// <summary>
    /// Turns the point by <paramref name="angle"/> degrees (clockwise, as on the label, where y
    /// grows downwards) about <paramref name="center"/>.
    /// </summary>
    public static PointF Rotate(this PointF point, PointF center, double angle)
    {
        double radians = angle * Math.PI / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        double dx = point.X - center.X;
        double dy = point.Y - center.Y;
        return new PointF((float)(center.X + dx * cos - dy * sin), (float)(center.Y + dx * sin + dy * cos));
    }
}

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
}

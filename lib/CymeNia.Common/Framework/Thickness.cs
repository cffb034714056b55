namespace CymeNia.Common.Framework;

/// <summary>
/// The four widths of a frame around a rectangle (margins, paddings), in the units of the rectangle.
/// </summary>
public struct Thickness
{
    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public double Left { get; set; }

    public double Top { get; set; }

    public double Right { get; set; }

    public double Bottom { get; set; }
}

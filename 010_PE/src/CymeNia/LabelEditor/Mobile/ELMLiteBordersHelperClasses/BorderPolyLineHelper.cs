/*
 * Builds unfilled PolyLine outlines for borders: a four-corner rectangle that can be grown by
 * separate horizontal and vertical offsets, and a short open horizontal line.
 */
using System.Drawing;
using CymeNia.UDF;
using PointF = System.Drawing.PointF;

namespace CymeNia.LabelEditor.Mobile.ELMLiteBordersHelperClasses;

public static class BorderPolyLineHelper
{
    /// <summary>
    /// Corners go top-left, top-right, bottom-right, bottom-left. offsetX widens both sides and
    /// offsetY extends both top and bottom, so bounds at x 1 with width 2 and offsetX 0.025 span x
    /// 0.975 to 3.025.
    /// </summary>
    public static PolyLine MakeRectangle(RectangleF bounds, double offsetX = 0, double offsetY = 0)
    {
        var boundaryRect = new PolyLine();
        boundaryRect.Points.Add(new PointF((float)(bounds.Left - offsetX), (float)(bounds.Top - offsetY)));
        boundaryRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width + offsetX), (float)(bounds.Top - offsetY)));
        boundaryRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width + offsetX), (float)(bounds.Top + bounds.Height + offsetY)));
        boundaryRect.Points.Add(new PointF((float)(bounds.Left - offsetX), (float)(bounds.Top + bounds.Height + offsetY)));
        boundaryRect.Filled = false;
        return boundaryRect;
    }

    public static PolyLine MakeBorderInnerRectangle(RectangleF bounds)
    {
        return MakeRectangle(bounds, 0.025, 0);
    }

    public static PolyLine MakeBorderOuterRectangle(RectangleF bounds)
    {
        return MakeRectangle(bounds, 0, 0.025);
    }

    /// <summary>
    /// point1 and point2 are the x and y of the start, and the line runs width units to the right
    /// at the same y.
    /// </summary>
    public static PolyLine MakeLine(float point1, float point2, float width)
    {
        var boundaryRect = new PolyLine();
        boundaryRect.Points.Add(new PointF(point1, point2));
        boundaryRect.Points.Add(new PointF(point1 + width, point2));
        boundaryRect.Filled = false;
        boundaryRect.Closed = false;
        return boundaryRect;
    }
}

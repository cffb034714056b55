/*
 * Implements the renderers' drawing calls on an SKCanvas over one bitmap, multiplying each
 * coordinate, radius and stroke width by ScaleX or ScaleY. Fills and outlines pass through
 * FillAndStroke, using paints from NewPaint and StrokePaint. PushClip, PushOpacity and
 * PushTransform each save the canvas and push the save count on _saves, and Pop restores the
 * latest count, so pushes and pops must pair in reverse order. Disposal releases the canvas but
 * not Bitmap.
 */
using System.Drawing;
using CymeNia.UDF;
using Microsoft.Maui.Controls.Shapes;
using PE.Renderers;
using SkiaSharp;
using Pen = PE.Renderers.Pen;
using RotateTransform = PE.Renderers.RotateTransform;
using ScaleTransform = PE.Renderers.ScaleTransform;
using TranslateTransform = PE.Renderers.TranslateTransform;

namespace BelneNor.Tests.Renderers;

/// <summary>
/// Test surface: a drawing context over a SkiaSharp bitmap, as the app's Android context draws
/// over its canvas. Logical units (96 to the inch) are scaled to pixels by ScaleX and ScaleY.
/// </summary>
internal sealed class SkiaDrawingContext : RasterizedDrawingContext
{
    /// <summary>
    /// Holds one save count per push. RestoreToCount undoes that push and any saves made after it.
    /// </summary>
    private readonly Stack<int> _saves = new();

    public SkiaDrawingContext(SKBitmap bitmap, double dpiX, double dpiY)
        : base(bitmap.Width, bitmap.Height, dpiX, dpiY)
    {
        Bitmap = bitmap;
        Canvas = new SKCanvas(bitmap);
        // With anti-aliasing off, edges get no blended pixels, so each pixel is either ink or
        // background.
        UseAntiAlias = false;
    }

    public SKBitmap Bitmap { get; }

    public SKCanvas Canvas { get; private set; }

    public override bool UseAntiAlias { get; set; }

    public override object GetDrawingArea() => Canvas;

    public SKPaint NewPaint(SKPaintStyle style, Color color) =>
        new() { Style = style, Color = new SKColor(color.R, color.G, color.B, color.A), IsAntialias = UseAntiAlias };

    /// <summary>
    /// For example, with ScaleX 2, a Left of 10 becomes 20.
    /// </summary>
    private SKRect Scaled(RectangleF r) =>
        new((float)(r.Left * ScaleX), (float)(r.Top * ScaleY), (float)(r.Right * ScaleX), (float)(r.Bottom * ScaleY));

    private SKPaint StrokePaint(Pen pen)
    {
        // A pen without a brush strokes black. Width is scaled by ScaleX alone, so a line is
        // equally wide in any direction.
        SKPaint paint = NewPaint(SKPaintStyle.Stroke, pen.Brush?.Color ?? Color.Black);
        paint.StrokeWidth = (float)(pen.Thickness * ScaleX);
        // Dash lengths are multiples of the pen thickness, with each one at least 0.1. With
        // thickness 1 and ScaleX 2, {2, 0} becomes {4, 0.2}. With fewer than two entries, the line
        // is drawn solid.
        if (pen.DashStyle?.Dashes is { Count: >= 2 } dashes)
            paint.PathEffect = SKPathEffect.CreateDash(dashes.Select(d => (float)(Math.Max(d, 0.1) * pen.Thickness * ScaleX)).ToArray(), 0);
        return paint;
    }

    private void FillAndStroke(Brush brush, Pen pen, Action<SKPaint> draw)
    {
        // Only a solid brush fills; a null or other brush leaves the shape unfilled. The fill is
        // drawn before the stroke, so the outline lies on top.
        if (brush is SolidColorBrush solid)
        {
            using SKPaint fill = NewPaint(SKPaintStyle.Fill, solid.Color);
            draw(fill);
        }

        if (pen != null)
        {
            using SKPaint stroke = StrokePaint(pen);
            draw(stroke);
        }
    }

    public override void DrawEllipse(Brush brush, Pen pen, PointF center, double radiusX, double radiusY) =>
        FillAndStroke(brush, pen, p => Canvas.DrawOval((float)(center.X * ScaleX), (float)(center.Y * ScaleY), (float)(radiusX * ScaleX), (float)(radiusY * ScaleY), p));

    public override void DrawGeometry(Brush brush, Pen pen, Geometry geometry)
    {
        using var path = new SKPath();
        if (geometry is PE.Renderers.RectangleGeometry rectangle)
        {
            path.AddRect(Scaled(rectangle.Rect));
        }
        else if (geometry is PathGeometry pathGeometry)
        {
            path.FillType = pathGeometry.FillRule == FillRule.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            foreach (PathFigure figure in pathGeometry.Figures)
            {
                path.MoveTo((float)(figure.StartPoint.X * ScaleX), (float)(figure.StartPoint.Y * ScaleY));
                // Only line segments reach the path; segments of other types are left out.
                foreach (LineSegment segment in figure.Segments.OfType<LineSegment>())
                    path.LineTo((float)(segment.Point.X * ScaleX), (float)(segment.Point.Y * ScaleY));
                if (figure.IsClosed)
                    path.Close();
            }
        }
        else
        {
            throw new ArgumentException("Only rectangle and path geometries are drawn.", nameof(geometry));
        }

        FillAndStroke(brush, pen, p => Canvas.DrawPath(path, p));
    }

    public override void DrawLine(Pen pen, PointF pointStart, PointF pointStop)
    {
        using SKPaint paint = StrokePaint(pen);
        Canvas.DrawLine((float)(pointStart.X * ScaleX), (float)(pointStart.Y * ScaleY), (float)(pointStop.X * ScaleX), (float)(pointStop.Y * ScaleY), paint);
    }

    public override void DrawRectangle(Brush brush, Pen pen, RectangleF bounds) =>
        FillAndStroke(brush, pen, p => Canvas.DrawRect(Scaled(bounds), p));

    public override void FillBackgroundWithColor(Color color) => Canvas.Clear(new SKColor(color.R, color.G, color.B, color.A));

    public override void DrawRoundedRectangle(Brush brush, Pen pen, RectangleF bounds, double radiusX, double radiusY) =>
        FillAndStroke(brush, pen, p => Canvas.DrawRoundRect(Scaled(bounds), (float)(radiusX * ScaleX), (float)(radiusY * ScaleY), p));

    public override void Pop() => Canvas.RestoreToCount(_saves.Pop());

    public override void PushClip(PE.Renderers.RectangleGeometry clipRect)
    {
        _saves.Push(Canvas.Save());
        Canvas.ClipRect(Scaled(clipRect.Rect));
    }

    public override void PushOpacity(double opacity) =>
        _saves.Push(Canvas.SaveLayer(new SKPaint { Color = new SKColor(0, 0, 0, (byte)Math.Round(255 * opacity)) }));

    public override void PushTransform(Transform transform)
    {
        // The save is pushed before the switch, so a transform of any other type still pushes one
        // entry, and its Pop stays paired.
        _saves.Push(Canvas.Save());
        switch (transform)
        {
            case RotateTransform rotate:
                Canvas.RotateDegrees((float)rotate.Angle, (float)(rotate.CenterX * ScaleX), (float)(rotate.CenterY * ScaleY));
                break;
            case TranslateTransform translate:
                Canvas.Translate((float)(translate.OffsetX * ScaleX), (float)(translate.OffsetY * ScaleY));
                break;
            case ScaleTransform scale:
                // Scale factors are ratios and are not converted; only the centre is.
                Canvas.Scale((float)scale.ScaleX, (float)scale.ScaleY, (float)(scale.CenterX * ScaleX), (float)(scale.CenterY * ScaleY));
                break;
        }
    }

    public override void DrawImage(IBitmapImage image, RectangleF rect)
    {
        // An image whose GetBitmap is not an SKBitmap is not drawn.
        if (image.GetBitmap() is SKBitmap bitmap)
            Canvas.DrawBitmap(bitmap, Scaled(rect));
    }

    public override IBitmapImage RotateImage(IBitmapImage image, double rotation) => image;

    public override void PrintingRenderingCompleted()
    {
    }

    protected override void Dispose(bool disposing)
    {
        // The null check makes a second Dispose harmless, and Bitmap stays readable after
        // disposal.
        Canvas?.Dispose();
        Canvas = null;
    }
}

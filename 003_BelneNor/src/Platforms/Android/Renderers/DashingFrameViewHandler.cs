/*
 * Draws a DashingFrame on Android through an AndroidBaseView whose draw callback is OnDraw. The
 * border is stroked around the full canvas in BorderColor and DashWidth, dashed when IsDashed, and
 * white diagonal lines fill the area when IsHashed.
 */
using Android.Graphics;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Handlers;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Platforms.Android;
using Rect = Android.Graphics.Rect;
using Paint = Android.Graphics.Paint;
using Path = Android.Graphics.Path;
using RectF = Android.Graphics.RectF;
using Color = Android.Graphics.Color;

namespace BelneNor.Platforms.Android.Renderers;

public sealed class DashingFrameViewHandler : ViewHandler<DashingFrame, AndroidBaseView>
{
    public DashingFrameViewHandler() : base(ViewMapper, ViewCommandMapper)
    {
    }

    protected override AndroidBaseView CreatePlatformView()
    {
        return new AndroidBaseView(this.Context) { DrawAction = OnDraw };
    }

    public void OnDraw(Canvas canvas)
    {
        DrawOutline(canvas);

        if (VirtualView.IsHashed)
        {
            var bounds = new Rect(0, 0, canvas.Width, canvas.Height);
            HashRectangle(canvas, bounds);
        }
    }

    private void DrawOutline(Canvas canvas)
    {
        using (var paint = new Paint { AntiAlias = true })
        using (var path = new Path())
        using (var direction = Path.Direction.Cw)
        using (var style = Paint.Style.Stroke)
        using (var dashEffect = new DashPathEffect(new[] { VirtualView.DashLength, VirtualView.DashLength }, 0))
        using (var rect = new RectF(0, 0, canvas.Width, canvas.Height))
        {
            path.AddRect(rect, direction);

            paint.StrokeWidth = VirtualView.DashWidth;
            paint.SetStyle(style);
            paint.Color = VirtualView.BorderColor.ToAndroid();

            if (VirtualView.IsDashed)
            {
                paint.SetPathEffect(dashEffect);
            }

            canvas.DrawPath(path, paint);
        }
    }

    private static void HashRectangle(Canvas canvas, Rect bounds)
    {
        // Clipping keeps lines that begin left of the bounds or run past them inside the area; the
        // clip stays on the canvas, and OnDraw draws nothing afterwards.
        canvas.ClipRect(bounds);

        using (var paint = new Paint { AntiAlias = true })
        {
            paint.Color = Color.White;

            // Starting one height left of the edge makes the first line end at the bottom-left
            // corner, so the stripes cover the whole area. Example: bounds 100 wide and 40 high
            // give lines starting at x = -40, -10, 20, 50 and 80.
            var offset = bounds.Left - bounds.Height();

            while (offset < bounds.Right)
            {
                canvas.DrawLine(
                    offset,
                    bounds.Top,
                    offset + bounds.Height(),
                    bounds.Bottom,
                    paint);

                offset += 30;
            }
        }
    }
}

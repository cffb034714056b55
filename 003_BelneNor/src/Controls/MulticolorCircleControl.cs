/*
 * Draws a filled ellipse on a SkiaSharp canvas, with the upper half in one color and the lower
 * half in another, plus an optional circular outline. Each bindable property's change callback
 * calls InvalidateSurface, so setting any of them leads to a fresh OnPaintSurface pass. That pass
 * redraws everything from the current property values. The halves are painted first and the border
 * last, so the outline lies over their edges.
 */
using CommunityToolkit.Maui;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace BelneNor.Controls
{
    /// <summary>
    /// Control for drawing a circle with a border, and top and bottom halfs of different colors
    /// </summary>
    public class MulticolorCircleControl : SKCanvasView
    {

        /// <summary>
        /// Defaults to true. When it is false, the paint pass skips the outline and draws only the
        /// two halves.
        /// </summary>
        public static readonly BindableProperty DrawBorderProperty = BindableProperty.Create(
            nameof(DrawBorder),
            typeof(bool),
            typeof(MulticolorCircleControl),
            true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((MulticolorCircleControl)bindable).InvalidateSurface());

        /// <summary>
        /// Stroke width of the outline in pixels, with a default of 1. The same value is also
        /// subtracted from the height when the outline's radius is computed.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
            nameof(BorderThickness),
            typeof(int),
            typeof(MulticolorCircleControl),
            1,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((MulticolorCircleControl)bindable).InvalidateSurface());

        public int BorderThickness
        {
            get => (int)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor),
            typeof(Color),
            typeof(MulticolorCircleControl),
            Colors.Silver,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((MulticolorCircleControl)bindable).InvalidateSurface());

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public static readonly BindableProperty TopColorProperty = BindableProperty.Create(
            nameof(TopColor),
            typeof(Color),
            typeof(MulticolorCircleControl),
            Colors.Black,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((MulticolorCircleControl)bindable).InvalidateSurface());


        public Color TopColor
        {
            get => (Color)GetValue(TopColorProperty);
            set => SetValue(TopColorProperty, value);
        }

        public static readonly BindableProperty BottomColorProperty = BindableProperty.Create(
            nameof(BottomColor),
            typeof(Color),
            typeof(MulticolorCircleControl),
            Colors.White,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((MulticolorCircleControl)bindable).InvalidateSurface());


        public Color BottomColor
        {
            get => (Color)GetValue(BottomColorProperty);
            set => SetValue(BottomColorProperty, value);
        }

        public bool DrawBorder
        {
            get => (bool)GetValue(DrawBorderProperty);
            set => SetValue(DrawBorderProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            // A null TopColor ends the pass before the canvas is cleared, so this pass draws
            // nothing at all.
            if (TopColor == null)
            {
                return;
            }

            SKImageInfo info = e.Info;
            var canvas = e.Surface.Canvas;
            // Clears to transparent, so the corners outside the ellipse keep nothing from an
            // earlier pass.
            canvas.Clear();
            using (var topFillPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = TopColor.ToSKColor(), StrokeWidth = 1 })
            {
                SKRect rect = new SKRect(0, 0, info.Width, info.Height);

                using (var topPath = new SKPath())
                {
                    // The arc starts at the rightmost point (angle 0) and sweeps 180 degrees
                    // counterclockwise over the top to the leftmost point. Filling the open arc
                    // closes it along the horizontal diameter, which gives the upper half of the
                    // ellipse inscribed in the whole view rectangle.
                    topPath.AddArc(rect, 0, -180);
                    canvas.DrawPath(topPath, topFillPaint);
                }
            }
            using (var bottomFillPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = BottomColor.ToSKColor(), StrokeWidth = 1 })
            {
                SKRect rect2 = new SKRect(0, 0, info.Width, info.Height);

                using (var bottomPath = new SKPath())
                {
                    // A positive sweep on the same rectangle runs the arc clockwise under the
                    // bottom. The fill gives the lower half, which meets the upper half along the
                    // same diameter.
                    bottomPath.AddArc(rect2, 0, 180);
                    canvas.DrawPath(bottomPath, bottomFillPaint);
                }
            }
            if (DrawBorder)
            {
                using (var bordePaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = BorderColor.ToSKColor(), StrokeWidth = BorderThickness })
                {
                    // The stroke is centered on the radius, so removing the thickness from the
                    // height makes the outer edge touch the top and bottom. For example, height
                    // 100 and thickness 4 give radius (100-4)/2 = 48, and the stroke reaches 50.
                    // The radius comes from the height only, and integer division applies: height
                    // 101 with thickness 2 gives 49.
                    canvas.DrawCircle(info.Width / 2, info.Height / 2, (info.Height - BorderThickness) / 2, bordePaint);
                }
            }
        }
    }
}

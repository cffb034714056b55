using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp;

namespace BelneNor.Controls;

/// <summary>
/// This is the orientation of the ruler
/// </summary>
public enum RulerOrientation
{
    /// <summary>
    /// This ruler is used in landscape mode
    /// </summary>
    Horizontal,
    /// <summary>
    /// This ruler is used in portrait mode
    /// </summary>
    Vertical,
}

/// <summary>
/// This is a control to display a ruler on the screen
/// </summary>
public class RulerControl : SKCanvasView
{
    /// <summary>
    /// Changing Orientation does not repaint the surface, so a new value only shows after the next
    /// invalidation from another property.
    /// </summary>
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
        nameof(Orientation),
        typeof(RulerOrientation),
        typeof(RulerControl),
        RulerOrientation.Horizontal,
        BindingMode.TwoWay);

    /// <summary>
    /// Any change of tick colour repaints, and the paint getters below rebuild their cached paints
    /// on that next paint.
    /// </summary>
    public static readonly BindableProperty TickColorProperty = BindableProperty.Create(
        nameof(TickColor),
        typeof(Microsoft.Maui.Graphics.Color),
        typeof(RulerControl),
        Colors.White,
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            ((RulerControl)bindable).InvalidateSurface();
        });

    /// <summary>
    /// In view units, so the paint step scales it by the canvas-to-view ratio before drawing.
    /// </summary>
    double _zeroOffset = 0;
    /// <summary>
    /// This is the zero smallest increment offset on ruler
    /// </summary>
    public double ZeroOffset
    {
        get { return _zeroOffset; }
        set
        {
            // Skips the repaint and change notification when the value is unchanged.
            if (_zeroOffset != value)
            {
                _zeroOffset = value;
                InvalidateSurface();
                OnPropertyChanged();
            }
        }
    }
    SKPaint? _tickPaint;
    SKPaint? _tickNumberPaint;
    // The numbers' text: 40 high, centred on their tick, with subpixel positioning.
    readonly SKFont _tickNumberFont = new SKFont { Size = 40, Subpixel = true };
    // We need to cache the paints because they are expensive to create
    // and this lets us recreate them if the tick color changes
    SKPaint? TickPaint
    {
        get
        {
            // The cached paint is reused only while its colour still matches TickColor; otherwise
            // it is disposed and replaced.
            if (_tickPaint is not null && _tickPaint.Color == TickColor.ToSKColor())
            {
                return _tickPaint;
            }
            _tickPaint?.Dispose();
            _tickPaint = new SKPaint
            {
                Color = TickColor.ToSKColor(),
                IsAntialias = true,
                Style = SKPaintStyle.StrokeAndFill,
            };
            return _tickPaint;
        }
    }
    /// <summary>
    /// Number text display color of the ruler measurement numbers
    /// </summary>
    SKPaint? TickNumberPaint
    {
        get
        {
            if (_tickNumberPaint is not null && _tickNumberPaint.Color == TickColor.ToSKColor())
            {
                return _tickNumberPaint;
            }
            _tickNumberPaint?.Dispose();
            _tickNumberPaint = new SKPaint
            {
                Color = TickColor.ToSKColor(),
                IsAntialias = true,
            };
            return _tickNumberPaint;
        }
    }
    /// <summary>
    /// Multiplies the pixel spacing between ticks; at 2 each tick step covers twice as many pixels.
    /// </summary>
    double _rulerScale = 1;

    /// <summary>
    /// This is the scale of the ruler
    /// </summary>
    public double RulerScale
    {
        get { return _rulerScale; }
        set
        {
            // Exact comparison, so only a value that differs in any bit triggers a repaint.
            if (_rulerScale != value)
            {
                _rulerScale = value;
                InvalidateSurface();
                OnPropertyChanged();
            }
        }
    }
    /// <summary>
    /// Constructs the ruler
    /// </summary>
    public RulerControl()
    {
        BackgroundColor = Colors.Black;
    }
    /// <summary>
    /// BackgroundColor is not one of this control's bindable properties with a repaint callback, so
    /// the change is caught here.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // If the background color has changed, we need to repaint the surface
        if (propertyName == nameof(BackgroundColor))
        {
            InvalidateSurface();
        }
    }
    /// <summary>
    /// This is the orientation of the ruler
    /// </summary>
    public RulerOrientation Orientation
    {
        get => (RulerOrientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
    /// <summary>
    /// This is the color the ruler ticks and labels are drawn
    /// </summary>
    public Microsoft.Maui.Graphics.Color TickColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(TickColorProperty);
        set => SetValue(TickColorProperty, value);
    }
    protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        base.OnPaintSurface(e);

        var info = e.Info;
        SKCanvas? canvas = e.Surface.Canvas;

        SKPaint tickPaint = TickPaint;
        SKPaint tickNumberPaint = TickNumberPaint;

        // The whole surface is cleared every paint, so ticks never accumulate between frames.
        canvas.Clear(BackgroundColor.ToSKColor());

        bool useInches = AppSettings.IsUnitOfMeasureInInches;

        // Dpi is taken along the axis the ruler runs on, since a display's horizontal and vertical
        // density can differ.
        var dpi = Orientation == RulerOrientation.Horizontal ? Common.GetInstance<SharedCommonUtilities.IDevice>().Display.Xdpi : Common.GetInstance<SharedCommonUtilities.IDevice>().Display.Ydpi;
        // Converts the offset from view units to canvas pixels, e.g. offset 10 on a 400-wide view
        // drawn at 1200 pixels gives 30.
        var zeroOffsetOnScreen = Orientation == RulerOrientation.Horizontal ? ((ZeroOffset * info.Width) / Width) : (ZeroOffset * info.Height) / Height;
        // One step is an eighth of an inch or one millimetre; at 400 dpi and scale 1 that is 50
        // pixels, or about 15.7 pixels per millimetre.
        var PixelsPerStep = useInches ? dpi / 8.0 * RulerScale : dpi / CymeNia.Common.ExtensionMethods.DoubleExtensions.InchesToMM(1) * RulerScale;
        // Labels fall every half inch (4 eighths) or every centimetre (10 mm).
        int NumberEvery = useInches ? 4 : 10;

        int i = 0;
        if (Orientation == RulerOrientation.Horizontal)
        {
            // Ticks start at the zero offset and run only forward, so nothing is drawn before
            // zero, and an offset past the width draws no ticks.
            for (double offset = zeroOffsetOnScreen; offset < info.Width; offset += PixelsPerStep)
            {
                if ((i % NumberEvery) == 0)
                {
                    tickPaint.StrokeWidth = 2;
                    // Major ticks are 2 pixels wide and shifted one pixel left so they stay
                    // centred on the position; casting to int snaps them to whole pixels.
                    canvas.DrawLine((float)(int)(offset - 1), info.Height * 0.5f, (float)(int)(offset - 1), info.Height, tickPaint);
                    var measurement = string.Empty;
                    if (useInches)
                    {
                        // Every 8th of an inch
                        float value = (float)i / 8;
                        // "###.#" shows 0.5 as ".5" and 1.0 as "1"; zero is special-cased because
                        // the format would render it as an empty string.
                        measurement = value == 0 ? "0" : value.ToString("###.#");
                    }
                    else
                    {
                        // Millimetre labels count steps, so the label 10 sits at 10 mm.
                        measurement = ((float)i).ToString(System.Globalization.CultureInfo.CurrentCulture);
                    }
                    canvas.DrawText(measurement, (float)offset, info.Height * 0.33f, SKTextAlign.Center, _tickNumberFont, tickNumberPaint);
                }
                else
                {
                    tickPaint.StrokeWidth = 1;
                    canvas.DrawLine((float)(int)offset, info.Height * 0.75f, (float)(int)offset, info.Height, tickPaint);
                }
                i++;
            }
        }
        else
        {
            // Same as the horizontal loop but along the height.
            for (double offset = zeroOffsetOnScreen; offset < info.Height; offset += PixelsPerStep)
            {
                if ((i % NumberEvery) == 0)
                {
                    tickPaint.StrokeWidth = 2;
                    canvas.DrawLine(info.Width * 0.5f, (float)(int)(offset - 1), info.Width, (float)(int)(offset - 1), tickPaint);
                    var measurement = string.Empty;
                    if (useInches)
                    {
                        // Every 8th of an inch
                        float value = (float)i / 8;
                        measurement = value == 0 ? "0" : value.ToString("###.#");
                    }
                    else
                    {
                        measurement = ((float)i).ToString(System.Globalization.CultureInfo.CurrentCulture);
                    }
                    // Rotating about the label's own anchor turns the text to read along the
                    // ruler, and the opposite rotation after drawing restores the canvas for the
                    // following ticks.
                    canvas.RotateDegrees(-90, info.Width * 0.33f, (float)offset);
                    canvas.DrawText(measurement, info.Width * 0.33f, (float)offset, SKTextAlign.Center, _tickNumberFont, tickNumberPaint);
                    canvas.RotateDegrees(90, info.Width * 0.33f, (float)offset);
                }
                else
                {
                    tickPaint.StrokeWidth = 1;
                    canvas.DrawLine(info.Width * 0.75f, (float)(int)offset, info.Width, (float)(int)offset, tickPaint);
                }
                i++;
            }
        }
    }
}

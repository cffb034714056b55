/*
 * Shows a rectangle whose upper and lower halves are filled with two colors, with an optional
 * outline, drawn on the SkiaCanvas element inside this AbsoluteLayout. The color and border
 * properties invalidate that canvas when they change, and OnPaintSkiaCanvas then repaints from the
 * current values. The badge properties have no change callback. The constructor makes this control
 * the binding context of its direct children, so those children can bind to Badge, DrawBadge and
 * the other properties.
 */
using CommunityToolkit.Maui;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace BelneNor.Controls;

/// <summary>
/// Control to draw a rectangle with a border, and top and bottom hals with different colours
/// </summary>
public partial class MulticolorRectangleControl : AbsoluteLayout
{
    /// <summary>
    /// This property and the other drawing properties invalidate SkiaCanvas rather than the layout,
    /// because the canvas element is what holds the drawing surface.
    /// </summary>
    public static readonly BindableProperty DrawBorderProperty = BindableProperty.Create(
        nameof(DrawBorder),
        typeof(bool),
        typeof(MulticolorRectangleControl),
        true,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((MulticolorRectangleControl)bindable).SkiaCanvas.InvalidateSurface());

    public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
        nameof(BorderThickness),
        typeof(int),
        typeof(MulticolorRectangleControl),
        1,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((MulticolorRectangleControl)bindable).SkiaCanvas.InvalidateSurface());

    public int BorderThickness
    {
        get => (int)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }

    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
        nameof(BorderColor),
        typeof(Color),
        typeof(MulticolorRectangleControl),
        Colors.Silver,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((MulticolorRectangleControl)bindable).SkiaCanvas.InvalidateSurface());

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public static readonly BindableProperty TopColorProperty = BindableProperty.Create(
        nameof(TopColor),
        typeof(Color),
        typeof(MulticolorRectangleControl),
        Colors.Black,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((MulticolorRectangleControl)bindable).SkiaCanvas.InvalidateSurface());

    public Color TopColor
    {
        get => (Color)GetValue(TopColorProperty);
        set => SetValue(TopColorProperty, value);
    }

    public static readonly BindableProperty BottomColorProperty = BindableProperty.Create(
        nameof(BottomColor),
        typeof(Color),
        typeof(MulticolorRectangleControl),
        Colors.White,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((MulticolorRectangleControl)bindable).SkiaCanvas.InvalidateSurface());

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

    /// <summary>
    /// Defaults to false and has no change callback, so setting it does not repaint the canvas.
    /// This class never reads it; children bound to it see it through the binding context set in
    /// the constructor.
    /// </summary>
    public static readonly BindableProperty DrawBadgeProperty = BindableProperty.Create(
        nameof(DrawBadge),
        typeof(bool),
        typeof(MulticolorRectangleControl),
        false);

  
    public bool DrawBadge
    {
        get => (bool)GetValue(DrawBadgeProperty);
        set => SetValue(DrawBadgeProperty, value);
    }

    /// <summary>
    /// A nullable image source with a default of null. Like DrawBadge, it is not used by the paint
    /// handler.
    /// </summary>
    public static readonly BindableProperty BadgeProperty = BindableProperty.Create(
        nameof(Badge),
        typeof(ImageSource),
        typeof(MulticolorRectangleControl),
        null);


    public ImageSource? Badge
    {
        get => (ImageSource?)GetValue(BadgeProperty);
        set => SetValue(BadgeProperty, value);
    }

    /// <summary>
    /// InitializeComponent must run first, so that the children declared in markup exist before the
    /// loop. Only direct children are visited. Each one that is a BindableObject gets this control
    /// as its binding context, which replaces any inherited context, so its bindings resolve
    /// against this control's properties.
    /// </summary>
    public MulticolorRectangleControl()
    {
        InitializeComponent();
        foreach (var child in Children)
        {
            if (child is BindableObject view)
            {
                view.BindingContext = this;
            }
        }
    }

    /// <summary>
    /// Paints the two halves first and the outline last, so the outline lies over their edges.
    /// </summary>
    private void OnPaintSkiaCanvas(object sender, SKPaintSurfaceEventArgs e)
    {
        SKImageInfo info = e.Info;
        var canvas = e.Surface.Canvas;
        canvas.Clear();
        using (var topFillPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = TopColor.ToSKColor(), StrokeWidth = 1 })
        {
            // Integer division sets the split at Height/2, and the bottom rectangle starts at the
            // same value, so no row is left unpainted. For example, height 101 gives a top band
            // from 0 to 50 and a bottom band from 50 to 101.
            SKRect rect = new SKRect(0, 0, info.Width, info.Height / 2);
            canvas.DrawRect(rect, topFillPaint);
        }
        using (var bottomFillPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = BottomColor.ToSKColor(), StrokeWidth = 1 })
        {
            SKRect rect = new SKRect(0, info.Height / 2, info.Width, info.Height);
            canvas.DrawRect(rect, bottomFillPaint);
        }
        if (DrawBorder)
        {
            using (var bordePaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = BorderColor.ToSKColor(), StrokeWidth = BorderThickness })
            {
                SKRect rect = info.Rect;
                // The stroke is centered on the rectangle's edge, so insetting by half the
                // thickness keeps it inside the view. Thickness 4 gives an inset of 2, and the
                // stroke then covers 0 to 4 from each edge. Unary minus applies before the
                // division, which truncates toward zero, so thickness 5 gives an inset of 2 and
                // thickness 1 gives 0.
                rect.Inflate(-BorderThickness / 2, -BorderThickness / 2);
                canvas.DrawRect(rect, bordePaint);
            }
        }
    }
}

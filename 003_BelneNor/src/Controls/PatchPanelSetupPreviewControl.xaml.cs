/*
 * Previews a patch panel: one port icon per port along one axis, plus separator lines painted with
 * SkiaSharp. _portConfiguration holds one distance per port, and every entry is set to the same
 * distance. Changing orientation, ports, count or distance each updates state, rebuilds the
 * layout, raises change notification and repaints; a Separator change only repaints. Port spacing
 * is the distance in inches divided by 0.61 and multiplied by 68. Icons use this value in layout
 * units, and the painters also multiply it by screen density to get pixels.
 */
using CymeNia.Common.ExtensionMethods;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace BelneNor.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PatchPanelSetupPreviewControl : ContentView
{

    /// <summary>
    /// Starts vertical, so the vertical image and painter apply by default.
    /// </summary>
    private bool _isVertical = true;
    /// <summary>
    /// Its Count is NumberOfPorts; each entry is the distance for one port.
    /// </summary>
    private List<double> _portConfiguration = new();

    private readonly ImageSource _portImage = ImageSource.FromFile("ic_patch_panel.png");
    private readonly ImageSource _portImageVertical = ImageSource.FromFile("ic_patch_panel_vert.png");

    /// <summary>
    /// While null, InvalidateCanvas and Separator changes trigger no repaint.
    /// </summary>
    private SKCanvasView? _canvas;
    private InvalidateMeasure.ImGrid? _grid;

    /// <summary>
    /// Defaults to SolidLines. A change only repaints the canvas; the layout is not rebuilt.
    /// </summary>
    public static readonly BindableProperty SeparatorProperty = BindableProperty.Create(
        "Separator", typeof(PatchPanelSeparatorType), typeof(PatchPanelSetupPreviewControl), PatchPanelSeparatorType.SolidLines, BindingMode.OneWay, propertyChanged:
        (bindable, oldValue, newValue) =>
            {
               if (bindable is PatchPanelSetupPreviewControl control)
                {
                    control._canvas?.InvalidateSurface();
                }
            });

    private double _distanceBetweenPorts;

    /// <summary>
    /// Always in inches: metric values are converted and rounded to two places, so 12.7 mm gives
    /// 0.5.
    /// </summary>
    private double ConvertedDistance => AppSettings.IsUnitOfMeasureInInches ?
        DistanceBetweenPorts :
        DistanceBetweenPorts.MMToInches().Round(2) ;

    public bool IsVertical
    {
        get => _isVertical;
        set 
        {
            // The guard avoids rebuilding the layout when the orientation is unchanged.
            if (_isVertical == value) return;
            _isVertical = value;
            LayoutControl();
            OnPropertyChanged();
            InvalidateCanvas();
        }
    }

    public PatchPanelSeparatorType Separator
    {
        get => (PatchPanelSeparatorType)GetValue(SeparatorProperty);
        set => SetValue(SeparatorProperty, value);
    }
    public List<double> PortConfiguration
    {
        get => _portConfiguration;
        set
        {
            // The guard compares references only. A different list is copied into the existing
            // instance, so the list returned by the getter stays the same object.
            if (_portConfiguration == value) return;
            _portConfiguration.Clear();
            _portConfiguration.AddRange(value);
            LayoutControl();
            OnPropertyChanged();
            InvalidateCanvas();
        }
    }

    public int NumberOfPorts
    {
        get => _portConfiguration.Count;
        set 
        {
            // Adding or trimming ports is done by AdjustNumberOfPorts, which keeps existing
            // entries.
            if (_portConfiguration.Count == value) return;

            AdjustNumberOfPorts(value, _portConfiguration);
            LayoutControl();
            OnPropertyChanged();
            InvalidateCanvas();
        } 
    }

    public double DistanceBetweenPorts
    {
        get => _distanceBetweenPorts;
        set 
        {
            if (_distanceBetweenPorts == value) return;

            // The field keeps the value rounded to two places, while every port entry is
            // overwritten with the value as passed.
            _distanceBetweenPorts = Math.Round(value, 2);
            AdjustPortDistance(value, _portConfiguration);
            LayoutControl();
            OnPropertyChanged();
            InvalidateCanvas();
        } 
    }

    /// <summary>
    /// Adds one icon per port. Its length on the panel axis is inches / 0.61 × 68, so 0.61 in gives
    /// 68 and 0.5 in about 55.7; the cross size is fixed at 48.
    /// </summary>
    private void LayoutPortIcons(Layout panelLayout)
    {
        const double patchPanelControlMultiplierSizeInScreenDots = 68;
        for (var i = 0; i < NumberOfPorts; i++)
        {
            var image = new Image
            {
                Source = IsVertical ? _portImageVertical : _portImage,
                Aspect = Aspect.AspectFit
            };

            if (IsVertical)
            {
                image.WidthRequest = 48;
                image.HeightRequest = ConvertedDistance / 0.61 * patchPanelControlMultiplierSizeInScreenDots;
                image.VerticalOptions = LayoutOptions.Center;
            }
            else
            {
                image.HeightRequest = 48;
                image.WidthRequest = ConvertedDistance / 0.61 * patchPanelControlMultiplierSizeInScreenDots;
                image.HorizontalOptions = LayoutOptions.Center;
            }


            panelLayout.Children.Add(image);
        }
    }

    // adjusts distance based on updated distance input
    private void AdjustPortDistance(double portDistance, List<double> portConfiguration)
    {
        // Overwrites every entry with the new distance, so no per-port distance is kept.
        for (var i = 0; i < portConfiguration.Count(); i++)
        {
            if (portConfiguration[i] != portDistance)
            {
                portConfiguration[i] = portDistance;
            }
        }
    }

    // adds or subtracts ports from the configuration list
    private void AdjustNumberOfPorts(int numberOfPorts, List<double> portConfiguration)
    {
        var currentNumberOfPorts = portConfiguration.Count;

        if (currentNumberOfPorts == numberOfPorts) return;

        if (currentNumberOfPorts < numberOfPorts)
        {
            for (var i = 0; i < numberOfPorts -currentNumberOfPorts; i++)
            {
                // New ports take the current distance, in the same unit as the existing ports.
                // Removal below goes from the end, so existing ports keep their values.
                portConfiguration.Add(DistanceBetweenPorts);
            }
        }
        else
        {
            for (var i = currentNumberOfPorts - 1; i >= numberOfPorts ; i--)
            {
                portConfiguration.RemoveAt(i);

            }
        }
        // The list's content changed without its setter, so its change is raised here; the
        // NumberOfPorts setter then raises its own.
        OnPropertyChanged(nameof(PortConfiguration));

    }


    /// <summary>
    /// Separators run across the width at pixel offsets of i × inches / 0.61 × 68 × density. With
    /// 0.61 in and density 2, each port takes 136 pixels. A closing line is drawn 4 pixels above
    /// the bottom edge.
    /// </summary>
    private void OnPaintPreviewLabelVertical(object? sender, SKPaintSurfaceEventArgs e)
    {
        e.Surface.Canvas.Clear(SKColors.White);

        // With no separator, the canvas is only cleared to white.
        if (Separator == PatchPanelSeparatorType.None) return;
        const double patchPanelControlMultiplierSizeInScreenDots = 68;

        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        var density = mainDisplayInfo.Density;

        // Created per paint and disposed in the finally block below.
        var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };
        


        void DrawSeparator(float yPoint)
        {
            switch (Separator)
            {
                case PatchPanelSeparatorType.None:
                    break;
                case PatchPanelSeparatorType.SolidLines:
                    e.Surface.Canvas.DrawLine(0, yPoint, e.Info.Width, yPoint, paint);
                    break;
                // Tics are short marks at both ends, each a tenth of the width: 0–50 and 450–500
                // on a 500-pixel canvas.
                case PatchPanelSeparatorType.Tics:
                    e.Surface.Canvas.DrawLine(0, yPoint, e.Info.Width / 10f, yPoint, paint);
                    e.Surface.Canvas.DrawLine(e.Info.Width - (e.Info.Width / 10f), yPoint, e.Info.Width, yPoint, paint);
                    break;
                case PatchPanelSeparatorType.DashedLines:
                    // The dash pattern (30 on, 10 off) stays on this paint for the rest of this
                    // paint pass.
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 30f, 10f }, 0);
                    using (var path = new SKPath())
                    {
                        path.MoveTo(0, yPoint);
                        path.LineTo(e.Info.Width, yPoint);
                        e.Surface.Canvas.DrawPath(path, paint);
                    }

                    break;
            }
        }

        try
        {
            for (var i = 0; i < NumberOfPorts; i++)
            {
                var point = (float)(i * ConvertedDistance / 0.61 * patchPanelControlMultiplierSizeInScreenDots * density);

                // Move all control lines 4 pixels down so Drawline will output all 4 pixel-line-width
                if (point == 0) point = paint.StrokeWidth;

                DrawSeparator(point);

                // After the last port, the far edge gets its own separator, inset by the stroke
                // width so the whole line stays on the canvas.
                if (i == NumberOfPorts - 1)
                {
                    point = e.Info.Height - paint.StrokeWidth;
                    DrawSeparator(point);
                }

            }
        }
        finally
        {
            paint?.Dispose();
        }

    }


    /// <summary>
    /// Mirrors the vertical painter with axes swapped: separators run down the height at x offsets,
    /// and the closing line sits at Width − 4.
    /// </summary>
    private void OnPaintPreviewLabelHorizontal(object? sender, SKPaintSurfaceEventArgs e)
    {
        e.Surface.Canvas.Clear(SKColors.White);

        if (Separator == PatchPanelSeparatorType.None) return;
        const double patchPanelControlMultiplierSizeInScreenDots = 68;


        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        var density = mainDisplayInfo.Density;

        var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };



        void DrawSeparator(float xPoint)
        {
            switch (Separator)
            {
                case PatchPanelSeparatorType.None:
                    break;
                case PatchPanelSeparatorType.SolidLines:
                    e.Surface.Canvas.DrawLine(xPoint, 0, xPoint, e.Info.Height, paint);
                    break;
                case PatchPanelSeparatorType.Tics:
                    e.Surface.Canvas.DrawLine(xPoint, 0, xPoint, e.Info.Height / 10f, paint);
                    e.Surface.Canvas.DrawLine(xPoint, (e.Info.Height - (e.Info.Height / 10f)), xPoint, e.Info.Height, paint);
                    break;
                case PatchPanelSeparatorType.DashedLines:
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 30f, 10f }, 0);
                    using (var path = new SKPath())
                    {
                        path.MoveTo(xPoint, 0);
                        path.LineTo(xPoint, e.Info.Height);
                        e.Surface.Canvas.DrawPath(path, paint);
                    }

                    break;
            }
        }

        try
        {
            for (var i = 0; i < NumberOfPorts; i++)
            {
                var point = (float)(i * ConvertedDistance / 0.61 * patchPanelControlMultiplierSizeInScreenDots * density);

                // Move all control lines 4 pixels down so Drawline will output all 4 pixel-line-width
                if (point == 0) point = paint.StrokeWidth;

                DrawSeparator(point);

                if (i == NumberOfPorts - 1)
                {
                    point = e.Info.Width - paint.StrokeWidth;
                    DrawSeparator(point);
                }

            }
        }
        finally
        {
            paint?.Dispose();
        }

    }

    /// <summary>
    /// Requests a repaint; it has no effect while _canvas is null.
    /// </summary>
    void InvalidateCanvas()
    {
        _canvas?.InvalidateSurface();
    }
}

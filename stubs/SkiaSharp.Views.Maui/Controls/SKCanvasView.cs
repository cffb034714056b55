// Stand-in for the SkiaSharp.Views.Maui.Controls package (not served here), written from its callers.

using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace SkiaSharp.Views.Maui.Controls;

/// <summary>
/// A view painted with Skia. There is no platform view behind it here: once the view has a size, each
/// InvalidateSurface paints it on a raster surface of the served SkiaSharp, its size the view's size in
/// pixels, through <see cref="OnPaintSurface"/> and the <see cref="PaintSurface"/> event.
/// </summary>
public class SKCanvasView : View
{
    private readonly object _paintLock = new();
    private bool _paintPending;

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    /// <summary>
    /// Asks for a repaint. Like a platform view, it paints on the next turn of the UI thread, once
    /// for any number of requests in between; with no dispatcher it paints at once.
    /// </summary>
    public void InvalidateSurface()
    {
        var dispatcher = FindDispatcher();
        if (dispatcher is null)
        {
            Paint();
            return;
        }

        lock (_paintLock)
        {
            if (_paintPending)
                return;
            _paintPending = true;
        }

        dispatcher.Dispatch(() =>
        {
            lock (_paintLock)
                _paintPending = false;
            Paint();
        });
    }

    private IDispatcher? FindDispatcher()
    {
        try
        {
            return Dispatcher;
        }
        catch (InvalidOperationException)
        {
            // No UI thread and no app yet.
            return null;
        }
    }

    protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        InvalidateSurface();
    }

    private void Paint()
    {
        var density = DeviceDisplay.Current.MainDisplayInfo.Density;
        if (density <= 0)
            density = 1;

        var width = (int)Math.Round(Width * density);
        var height = (int)Math.Round(Height * density);
        if (width <= 0 || height <= 0)
            return;

        var info = new SKImageInfo(width, height);
        using var surface = SKSurface.Create(info);
        if (surface is null)
            return;

        OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
    }
}

// Stand-in for the SkiaSharp.Views.Maui package (not served here), written from its callers.

namespace SkiaSharp.Views.Maui;

/// <summary>
/// The surface to paint on and its size in pixels.
/// </summary>
public class SKPaintSurfaceEventArgs : EventArgs
{
    public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
    {
        Surface = surface;
        Info = info;
    }

    public SKSurface Surface { get; }

    public SKImageInfo Info { get; }
}

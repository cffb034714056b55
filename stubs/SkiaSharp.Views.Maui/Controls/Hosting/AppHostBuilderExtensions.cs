// Stand-in for the SkiaSharp.Views.Maui.Controls package (not served here), written from its callers.

using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    /// <summary>
    /// Nothing to register: SKCanvasView paints on its own raster surface and needs no platform
    /// handler here.
    /// </summary>
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}

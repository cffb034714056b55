// Stand-in for the SkiaSharp.Views.Maui package (not served here), written from its callers.

using Microsoft.Maui.Graphics;

namespace SkiaSharp.Views.Maui;

public static class Extensions
{
    /// <summary>
    /// The MAUI colour as a Skia colour (each channel 0..1 scaled to 0..255).
    /// </summary>
    public static SKColor ToSKColor(this Color color)
        => new SKColor(
            (byte)Math.Round(color.Red * 255),
            (byte)Math.Round(color.Green * 255),
            (byte)Math.Round(color.Blue * 255),
            (byte)Math.Round(color.Alpha * 255));
}

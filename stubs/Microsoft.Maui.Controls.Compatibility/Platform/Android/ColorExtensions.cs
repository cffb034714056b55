// Stand-in for the Microsoft.Maui.Controls.Compatibility package (not served here), written from its
// callers.

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android;

public static class ColorExtensions
{
    /// <summary>
    /// The MAUI colour as an Android colour (each channel 0..1 scaled to 0..255).
    /// </summary>
    public static global::Android.Graphics.Color ToAndroid(this Microsoft.Maui.Graphics.Color color)
        => new global::Android.Graphics.Color(
            (byte)Math.Round(color.Red * 255),
            (byte)Math.Round(color.Green * 255),
            (byte)Math.Round(color.Blue * 255),
            (byte)Math.Round(color.Alpha * 255));
}

/*
 * Rebuilds a Color from its four ARGB channels, dropping any known-color name.
 */
using System.Drawing;

namespace PE.Printing;

internal static class ColorExtensions
{
    public static Color ToGdiColor(this Color color)
    {
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}

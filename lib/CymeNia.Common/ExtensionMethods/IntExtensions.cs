using System.Drawing;

namespace CymeNia.Common.ExtensionMethods;

public static class IntExtensions
{
    /// <summary>
    /// The colour whose ARGB value the integer holds, as printers and settings report colours.
    /// </summary>
    public static Color ToColor(this int argb)
    {
        return Color.FromArgb(argb);
    }
}

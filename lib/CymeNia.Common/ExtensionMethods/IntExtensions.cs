using System.Drawing;

namespace CymeNia.Common.ExtensionMethods;

public static class IntExtensions
{
    /// <summary>
    /// Runs <paramref name="action"/> <paramref name="count"/> times, passing the run's number from
    /// 1 up to <paramref name="count"/>; nothing runs for a count below 1.
    /// </summary>
    public static void Times(this int count, Action<int> action)
    {
        for (int i = 1; i <= count; i++)
            action(i);
    }

    /// <summary>
    /// The colour whose ARGB value the integer holds, as printers and settings report colours.
    /// </summary>
    public static Color ToColor(this int argb)
    {
        return Color.FromArgb(argb);
    }

    /// <summary>
    /// A parts database measure (whole ten-thousandths of an inch) in inches.
    /// </summary>
    public static double PartDimensionInInches(this int tenThousandths)
    {
        return tenThousandths / 10000.0;
    }
}

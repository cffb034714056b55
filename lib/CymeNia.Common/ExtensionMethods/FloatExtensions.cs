namespace CymeNia.Common.ExtensionMethods;

/// <summary>
/// The <see cref="DoubleExtensions"/> conversions for single precision values (the coordinates of
/// System.Drawing points and rectangles).
/// </summary>
public static class FloatExtensions
{
    public static float InchesToDots(this float inches)
    {
        return (float)((double)inches).InchesToDots();
    }

    /// <summary>
    /// The value rounded to a whole number.
    /// </summary>
    public static float Round(this float value)
    {
        return (float)Math.Round(value);
    }

    public static float Round(this float value, int digits)
    {
        return (float)Math.Round(value, digits);
    }
}

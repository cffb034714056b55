namespace CymeNia.Common.ExtensionMethods;

/// <summary>
/// Unit conversions of label measures. Label coordinates are inches; dots are the device
/// independent units the renderers and fonts work in, 96 to the inch; a point is 1/72 inch.
/// </summary>
public static class DoubleExtensions
{
    private const double DotsPerInch = 96.0;
    private const double PointsPerInch = 72.0;
    private const double MillimetersPerInch = 25.4;

    public static double InchesToDots(this double inches)
    {
        return inches * DotsPerInch;
    }

    public static double DotsToInches(this double dots)
    {
        return dots / DotsPerInch;
    }

    public static double DotsToInches(this float dots)
    {
        return dots / DotsPerInch;
    }

    public static double DotsToPoints(this double dots)
    {
        return dots * PointsPerInch / DotsPerInch;
    }

    public static double PointsToDots(this double points)
    {
        return points * DotsPerInch / PointsPerInch;
    }

    public static double InchesToMM(this double inches)
    {
        return inches * MillimetersPerInch;
    }

    public static double MMToInches(this double millimeters)
    {
        return millimeters / MillimetersPerInch;
    }

    /// <summary>
    /// A part dimension in inches as the whole ten-thousandths of an inch the label parts and the
    /// printer take: 4.25 gives 42500.
    /// </summary>
    public static int PartDimensionInTenThousandths(this double inches)
    {
        return (int)Math.Round(inches * 10000.0);
    }

    /// <summary>
    /// A parts database measure (ten-thousandths of an inch) in inches.
    /// </summary>
    public static double PartDimensionInInches(this double tenThousandths)
    {
        return tenThousandths / 10000.0;
    }

    /// <summary>
    /// Inches as pixels of a device with the given resolution.
    /// </summary>
    public static double InchesToDots(this double inches, double dpi)
    {
        return inches * dpi;
    }

    public static double DegreesToRadians(this double degrees)
    {
        return degrees * Math.PI / 180.0;
    }

    public static double Round(this double value, int digits)
    {
        return Math.Round(value, digits);
    }
}

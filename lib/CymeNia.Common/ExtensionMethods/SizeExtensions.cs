using System.Drawing;

namespace CymeNia.Common.ExtensionMethods;

/// <summary>
/// Unit conversions of sizes: dots (96 to the inch) to the inches label coordinates are in.
/// </summary>
public static class SizeExtensions
{
    public static SizeF DotsToInches(this SizeF size)
    {
        return new SizeF((float)size.Width.DotsToInches(), (float)size.Height.DotsToInches());
    }
}

/*
 * Formats a double inch value as a measurement string through the InchesToUnitOfMeasurementString
 * extension, with the fraction setting taken from the parameter. Values that are not doubles give
 * null.
 */
using System.Globalization;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls;

namespace BelneNor.Converters;

internal class InchesToUnitOfMeasurementStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not double doubleValue)
        {
            return null;
        }

        var showFraction = true;
        // A null or unparsable parameter keeps fractions on. "False" also parses, because
        // bool.TryParse ignores case.
        if (bool.TryParse(parameter as string, out var shouldShowFractions))
        {
            showFraction = shouldShowFractions;
        }

        return doubleValue.InchesToUnitOfMeasurementString(showFraction ? 3 : 0, showFraction ? 2 : 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

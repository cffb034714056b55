/*
 * Combines multi-binding values into one bool that is true only when every value is a boxed true.
 * ConvertBack returns true for each target when given true, and null otherwise.
 */
using System.Globalization;
using System.Linq;

namespace BelneNor.Converters;

// Converters utilized by multi-bindings
public class AllTrueMultiConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is null || !targetType.IsAssignableFrom(typeof(bool)))
        {
            return false;
        }

        // An empty array gives true, because All holds when there is nothing to test. A null,
        // non-bool or false entry gives false.
        return values.All(value => value is bool boolValue && boolValue);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue && !targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
        {
            return boolValue ? targetTypes.Select(t => (object)true).ToArray() : null;
        }

        return null;
    }
}

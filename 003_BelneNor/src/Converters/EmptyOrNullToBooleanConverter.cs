/*
 * Returns true for a null value or one whose text is empty, and flips the result when the
 * parameter is "inverse"; for example, "abc" with inverse gives true.
 */
using System.Globalization;

namespace BelneNor.Converters;

public class EmptyOrNullToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var shouldInvert = string.IsNullOrEmpty(value?.ToString());

        // The match is case-sensitive, and a non-string parameter makes the cast throw.
        if (parameter is not null && ((string)parameter).Equals("inverse"))
        {
            shouldInvert = !shouldInvert;
        }

        return shouldInvert;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

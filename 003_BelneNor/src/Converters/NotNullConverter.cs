using System.Globalization;

namespace BelneNor.Converters;

/// <summary>
/// True when the value is set (a view shown only while there is something to show).
/// </summary>
public class NotNullConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value != null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

using System.Globalization;

namespace BelneNor.Converters;

/// <summary>
/// Shows a print job's time (as the printer reports it, local) as a short date and time in the UI culture.
/// </summary>
public class PrintJobTimeToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A job whose time the printer has not reported yet keeps DateTime's default and shows nothing.
        if (value is not DateTime jobTime || jobTime == default)
        {
            return string.Empty;
        }

        return jobTime.ToString("g", CultureInfo.CurrentUICulture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

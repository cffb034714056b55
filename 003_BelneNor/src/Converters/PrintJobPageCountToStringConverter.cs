using System.Globalization;
using BelneNor.ExtensionMethods;

namespace BelneNor.Converters;

/// <summary>
/// Shows a print job's page count as "1 page" or "N pages" in the app's language.
/// </summary>
public class PrintJobPageCountToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not int pageCount)
        {
            return string.Empty;
        }

        return pageCount == 1
            ? "PrinterStatus_JobOnePage".Localize()
            : string.Format("PrinterStatus_JobPages".Localize(), pageCount);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

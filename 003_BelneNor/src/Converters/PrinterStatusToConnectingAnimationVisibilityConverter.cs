using System.Globalization;
using BelneNor.Models;

namespace BelneNor.Converters;

/// <summary>
/// True while the printer is connecting (the connecting animation shows); the parameter "inverse" gives the
/// opposite, for the status image shown in its place.
/// </summary>
public class PrinterStatusToConnectingAnimationVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isConnecting = value is PrinterStatusDetailsModel.PrinterStatus status &&
                           status == PrinterStatusDetailsModel.PrinterStatus.Connecting;

        if (parameter is string strParameter && strParameter.Equals("inverse"))
        {
            isConnecting = !isConnecting;
        }

        return isConnecting;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

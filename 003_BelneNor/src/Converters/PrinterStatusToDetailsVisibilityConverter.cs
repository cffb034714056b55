/*
 * Binding converter that gives true when a printer status model is Connected, Error or Warning. It
 * gives false for any other status, or when the bound value is not that model.
 */
using BelneNor.Models;

namespace BelneNor.Converters
{
    public class PrinterStatusToDetailsVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type?     targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            var printerStatusDetailsModel = value as PrinterStatusDetailsModel;
            // The value is the whole PrinterStatusDetailsModel, not just the status enum. Binding
            // the bare status would fail this cast and return false.
            if (printerStatusDetailsModel != null)
            {
                return printerStatusDetailsModel.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected ||
                       printerStatusDetailsModel.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Error     ||
                       printerStatusDetailsModel.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;
            }

            // Null and values of the wrong type both land here, so the details stay hidden.
            return false;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

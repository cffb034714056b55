/*
 * Binding converter that maps a printer status enum value to an image file. The parameter chooses
 * between two icon sets: "status_*" images by default, or "gear_*" images when the parameter is
 * the string "true". A non-status value yields null.
 */
using System.Globalization;
using BelneNor.Models;

namespace BelneNor.Converters
{
    public class PrinterStatusToImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type?     targetType, object? parameter, CultureInfo? culture)
        {
            // The value must be the status enum itself. A model object or an int falls through to
            // return null.
            if (value is PrinterStatusDetailsModel.PrinterStatus)
            {
                var    printerStatus      = (PrinterStatusDetailsModel.PrinterStatus) value;
                bool   isGeneralStatusReq = false;
                // The parameter is only honored as a string, as when ConverterParameter="True" is
                // set in XAML. A boxed bool or an unparsable string leaves the default status icon
                // set.
                if (parameter is string && bool.TryParse(parameter.ToString(), out var val))
                {
                    isGeneralStatusReq = val;
                }

                // Each case returns at once, so no break is needed. NoPrinter, Disconnected and
                // Connecting all show the same offline images.
                switch (printerStatus)
                {
                    case PrinterStatusDetailsModel.PrinterStatus.NoPrinter:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_noprinter.png");
                        }
                        return ImageSource.FromFile("gear_offline.png");
                    case PrinterStatusDetailsModel.PrinterStatus.Disconnected:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_noprinter.png");
                        }
                        return ImageSource.FromFile("gear_offline.png");
                    case PrinterStatusDetailsModel.PrinterStatus.Connecting:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_noprinter.png");
                        }
                        return ImageSource.FromFile("gear_offline.png");
                    // Only Connected shows a ready or ok image. Warning and Error below each have
                    // their own image pair.
                    case PrinterStatusDetailsModel.PrinterStatus.Connected:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_ok.png");
                        }
                        return ImageSource.FromFile("gear_ready.png");
                    case PrinterStatusDetailsModel.PrinterStatus.Warning:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_warning.png");
                        }
                        return ImageSource.FromFile("gear_warning.png");
                    case PrinterStatusDetailsModel.PrinterStatus.Error:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_error.png");
                        }
                        return ImageSource.FromFile("gear_error.png");
                    // Enum values not listed above fall back to the offline images. They do not
                    // return null.
                    default:
                        if (!isGeneralStatusReq)
                        {
                            return ImageSource.FromFile("status_noprinter.png");
                        }
                        return ImageSource.FromFile("gear_offline.png");
                }
            }
            // Reached only when the value is not a PrinterStatus, and gives no image.
            return null;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

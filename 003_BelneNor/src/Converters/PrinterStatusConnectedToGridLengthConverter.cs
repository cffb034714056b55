/*
 * Chooses between two grid lengths for a printer status model, using the first when the printer
 * counts as connected. The parameter holds two lengths plus an optional third segment that says
 * whether the printer must also be AEPP. That third segment defaults to true.
 */
using BelneNor.Models;
using System;
using System.ComponentModel;
using System.Globalization;

namespace BelneNor.Converters
{
    public class PrinterStatusConnectedToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null)
            {
                // A null model returns the integer 0, not a GridLength.
                return 0;
            }

            if (value is not PrinterStatusDetailsModel)
            {
                throw new ArgumentException($"Value must be of type {typeof(PrinterStatusDetailsModel)}.");
            }

            var separatedParameters = parameter.ToString().Split(';');

            if (separatedParameters is null || separatedParameters.Length < 2 || separatedParameters.Length > 3)
            {
                throw new ArgumentException("Parameter must contain two semicolon-delimited values optionally a 'true' or 'false' if the printer has to be AEPP (defaults to true).");
            }

            var input = (PrinterStatusDetailsModel)value;
            TypeConverter typeConverter = new GridLengthTypeConverter();
            GridLength valueConnected = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[0]);
            GridLength valueNotConnected = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[1]);

            // With only two segments, AEPP is required. A third segment must parse as a bool, or
            // bool.Parse throws.
            var isAeppPrinter = separatedParameters.Length != 3 || bool.Parse(separatedParameters[2]);

            // Connected, Error and Warning all count as connected. For example, "Auto;0;false"
            // gives Auto for a non-AEPP printer in Warning, while "Auto;0" gives zero for the same
            // printer.
            return (input.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connected || input.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Error || input.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Warning) && (!isAeppPrinter || input.IsAeppPrinter)
                ? valueConnected
                : valueNotConnected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

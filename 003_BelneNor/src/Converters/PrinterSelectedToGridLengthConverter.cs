/*
 * Chooses between two grid lengths for a printer status model, using the first while a printer is
 * selected and the second otherwise. Both are parsed from a parameter of exactly two
 * semicolon-delimited segments. The result also reads the static
 * AppSettings.SelectedPrinterInformation, so it depends on shared state outside the binding.
 */
using BelneNor.Models;
using System;
using System.ComponentModel;
using System.Globalization;

namespace BelneNor.Converters
{
    public class PrinterSelectedToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null)
            {
                // A null model returns the integer 0, not a GridLength, before the parameter is
                // read.
                return 0;
            }

            if (value is not PrinterStatusDetailsModel)
            {
                throw new ArgumentException($"Value must be of type {typeof(PrinterStatusDetailsModel)}.");
            }

            // The parameter is required, and a null one throws here before the count check.
            var separatedParameters = parameter.ToString().Split(';');

            if (separatedParameters is null || separatedParameters.Length != 2)
            {
                throw new ArgumentException("Parameter must contain exactly two values and be semicolon-delimited.");
            }

            var input = (PrinterStatusDetailsModel)value;
            TypeConverter typeConverter = new GridLengthTypeConverter();
            // With "Auto;0", a selected printer gets Auto and an unselected one gets zero.
            GridLength valueSelected = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[0]);
            GridLength valueNotSelected = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[1]);

            // Collapses to the second length when the status is NoPrinter or no printer is stored in
            // AppSettings, whatever the model says otherwise.
            return input.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.NoPrinter || AppSettings.SelectedPrinterInformation == null
                ? valueNotSelected
                : valueSelected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Binding converter that formats a length for display in the unit chosen by AppSettings. The
 * parameter names the unit of the incoming value; "inches" is matched case-insensitively, and any
 * other text means millimeters. The value is converted when its unit differs from the setting,
 * then formatted with a localized unit symbol.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using CymeNia.Common.ExtensionMethods;

namespace BelneNor.Converters
{
    public class UnitConverter : IValueConverter
    {
        public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            // The parameter must be non-null, or ToString throws. The value's ToString must parse
            // as a double under the current culture.
            var convertToInch = string.Compare(parameter.ToString(), "inches", StringComparison.OrdinalIgnoreCase) == 0;
            var           measurement         = double.Parse(value.ToString());

            // The value is converted only when its unit differs from the display unit. Inches
            // shown as inches, or mm shown as mm, pass through unchanged.
            if (AppSettings.IsUnitOfMeasureInInches)
            {
                if (convertToInch is false)
                {
                    measurement = measurement.MMToInches();
                }
            }
            else
            {
                if (convertToInch)
                {
                    measurement = measurement.InchesToMM();
                }
            }

            var postFix = AppSettings.IsUnitOfMeasureInInches ? Translator.Localize("Shared_Inch_Symbol") : Translator.Localize("Shared_Millimeter_Symbol");
            // Inches keep up to 3 decimals and mm up to 2, with trailing zeros dropped. Given the
            // space added to postFix below, 1.23456 in inches gives "1.235 " plus the symbol. In
            // mm, 12.3456 gives "12.35", then two spaces, then the symbol.
            var format  = AppSettings.IsUnitOfMeasureInInches ? "{0:0.###}{1}" : "{0:0.##} {1}";
            postFix = " " + postFix;

            return string.Format(format, measurement, postFix);
        }


        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

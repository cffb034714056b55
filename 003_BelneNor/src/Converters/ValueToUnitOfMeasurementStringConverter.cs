/*
 * Binding converter that formats a double length as a unit-of-measure string. The parameter
 * decides whether the unit specifier is shown. Non-double values yield null.
 */
using BelneNor.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;

namespace BelneNor.Converters
{
    internal class ValueToUnitOfMeasurementStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            double val;
            if(value is double)
                val = (double)value;
            else
                return null;

            bool showUnits = true;
            // Units stay shown unless the parameter is the string "false", in any case. A missing
            // or unparsable parameter keeps them.
            if(bool.TryParse(parameter as string, out var val2))
                showUnits = val2;

            // When the app uses millimeters, the value is taken as mm and turned into inches
            // first. InchesToUnitOfMeasurementString always receives inches.
            if(!AppSettings.IsUnitOfMeasureInInches)
                val = val.MMToInches();
            
            return val.InchesToUnitOfMeasurementString(includeUnitOfMeasureSpecifier: showUnits);
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

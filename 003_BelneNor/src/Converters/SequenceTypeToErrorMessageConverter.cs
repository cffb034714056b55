/*
 * Binding converter that picks a localized start/end value error message for a sequence base type.
 * Numeric, Alphabetic, AlphaNumeric, Hex, Octal and Binary each have their own resource key. Other
 * values yield null.
 */
using BelneNor.ExtensionMethods;
using CymeNia.UDF.Enumerations;

namespace BelneNor.Converters
{
    internal class SequenceTypeToErrorMessageConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            // Null is the result for a value that is not a BaseSequenceType and for an enum value
            // without a case below.
            string returnVal = null;
            if(value is BaseSequenceType)
            {
                // Each case only sets returnVal and breaks, so all paths reach one shared return.
                switch((BaseSequenceType)value)
                {
                    case BaseSequenceType.Numeric:
                        returnVal = "SequenceTabPropertyView_Numeric_StartEndValueError".Localize();
                        break;
                    case BaseSequenceType.Alphabetic:
                        returnVal = "SequenceTabPropertyView_Alphabetic_StartEndValueError".Localize();
                        break;
                    case BaseSequenceType.AlphaNumeric:
                        returnVal = "SequenceTabPropertyView_AlphaNumeric_StartEndValueError".Localize();
                        break;
                    case BaseSequenceType.Hex:
                        returnVal = "SequenceTabPropertyView_Hex_StartEndValueError".Localize();
                        break;
                    case BaseSequenceType.Octal:
                        returnVal = "SequenceTabPropertyView_Octal_StartEndValueError".Localize();
                        break;
                    case BaseSequenceType.Binary:
                        returnVal = "SequenceTabPropertyView_Binary_StartEndValueError".Localize();
                        break;
                }
            }
            // A null result leaves the bound error text empty.
            return returnVal;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Binding converter that turns a sequence label count into a localized error message. Counts over
 * 9999 get a maximum-exceeded message, and any other int gets a general count error. A non-int
 * value yields null.
 */
using BelneNor.ExtensionMethods;
using PE.UDF.Enumerations;

namespace BelneNor.Converters
{
    internal class SequenceLabelCountToErrorMessageConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            int numLabels;
            if(value is int)
                numLabels = (int)value;
            else
                return null;
            
            // For example, 10000 gives the "greater than max" text. 0, 1 or 9999 all give the
            // general count error.
            if(numLabels > 9999)
                return "SequenceTabPropertyView_CountValueGreaterThanMaxError".Localize();
            else
                return "SequenceTabPropertyView_CountValueError".Localize();
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}

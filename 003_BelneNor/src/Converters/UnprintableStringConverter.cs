/*
 * Two-way binding converter that shows a tab delimiter as a localized word and turns that word
 * back into a tab. Other strings pass through unchanged, and null or empty becomes an empty
 * string.
 */
using BelneNor.ExtensionMethods;

namespace BelneNor.Converters
{
    public class UnprintableStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            var stringValue = value as string;

            if (stringValue == null || string.IsNullOrEmpty(stringValue))
                return string.Empty;

            switch (stringValue)
            {
                // Only a string that is a single tab is swapped. A string that merely contains a
                // tab is shown as it is.
                case "\t":
                    return "SpreadsheetDelimiter_Tab".Localize();
                default:
                    return stringValue;
            }
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            var stringValue = value as string;

            if (stringValue == null || string.IsNullOrEmpty(stringValue))
                return string.Empty;

            // Both sides are upper-cased, so the user can type the localized word in any letter
            // case and still get "\t" back.
            if (stringValue.ToUpper() == "SpreadsheetDelimiter_Tab".Localize().ToUpper())
                return "\t";
            
            return stringValue;
        }
    }
}

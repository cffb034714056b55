/*
 * Formats a bound date for display using the culture's short date pattern with a two-digit year.
 * Values that are not dates show as empty text.
 */
using System.Globalization;

namespace CloudFileProvider.UI.Mobile.Converters
{
    internal class DateTimeDisplayValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The `as DateTime?` cast yields null both for null and for any non-DateTime value,
            // and the check below turns that into an empty string.
            DateTime? converted_value = value as DateTime?;

            if (converted_value == null)
            {
                return string.Empty;
            }

            string shortDateTimePattern = culture.DateTimeFormat.ShortDatePattern;
            // A pattern such as M/d/yyyy becomes M/d/yy; patterns without a four-digit year token
            // pass through unchanged.
            shortDateTimePattern = shortDateTimePattern.Replace("yyyy", "yy");

            return $"{converted_value.Value.ToString(shortDateTimePattern)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

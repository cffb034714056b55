/*
 * Returns the first character of a string value, or null for any non-string. An empty string
 * yields the null character from FirstOrDefault.
 */
using System.Globalization;
using System.Linq;

namespace BelneNor.Converters
{
	public class OnlyFirstLetterOfStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is not string strValue ? (char?)null : strValue.FirstOrDefault();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

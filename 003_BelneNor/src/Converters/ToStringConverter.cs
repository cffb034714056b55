using System.Globalization;

namespace BelneNor.Converters
{
	// This converter shows a value as its text (e.g. a count in a text field, a list item by its ToString).
	public class ToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value?.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

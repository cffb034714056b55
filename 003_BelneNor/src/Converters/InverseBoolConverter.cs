using System.Globalization;

namespace BelneNor.Converters
{
	// This converter returns the opposite of a bool, both ways (e.g. a view shown while a flag is off).
	public class InverseBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool boolValue && boolValue);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool boolValue && boolValue);
		}
	}
}

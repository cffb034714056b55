using System.Globalization;

namespace BelneNor.Converters
{
	// This converter returns a text without its spaces (e.g. a button's caption made into its automation id).
	public class RemoveSpacesConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value?.ToString()?.Replace(" ", string.Empty);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System.Globalization;

namespace BelneNor.Converters
{
	// This converter turns a bool into a menu's alignment: the round tablet menu opens from the end when the flag is set,
	// the square one from the start.
	public class BoolToAlignementConverter : IValueConverter
	{
		private readonly bool _isRoundMenuTablet;

		public BoolToAlignementConverter(bool isRoundMenuTablet)
		{
			_isRoundMenuTablet = isRoundMenuTablet;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var isTrue = value is bool boolValue && boolValue;
			return isTrue == _isRoundMenuTablet ? LayoutOptions.End : LayoutOptions.Start;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is LayoutOptions options && (options.Alignment == LayoutAlignment.End) == _isRoundMenuTablet;
		}
	}
}

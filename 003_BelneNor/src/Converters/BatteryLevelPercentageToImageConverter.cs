/*
 * Maps an integer battery percentage to one of four bundled images; non-int input yields null.
 */
using System.Globalization;

namespace BelneNor.Converters;

public class BatteryLevelPercentageToImageConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is not int percentage)
		{
			return null;
		}

		// Bands are 51 and above green, 21–50 orange, 11–20 red, and 10 or below low. For example,
		// 50 falls to orange because each test is strictly greater than.
		if (percentage > 50)
		{
			return ImageSource.FromFile("ic_battery_green.png");
		}
		else if (percentage > 20)
		{
			return ImageSource.FromFile("ic_battery_orange.png");
		}
		else if (percentage > 10)
		{
			return ImageSource.FromFile("ic_battery_red.png");
		}

		return ImageSource.FromFile("ic_battery_low.png");
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}

}

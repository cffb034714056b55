/*
 * Chooses between two grid lengths by whether the bound value is null. Both lengths are parsed
 * from a parameter of exactly two semicolon-delimited segments, with the non-null length first.
 */
using System.ComponentModel;
using System.Globalization;

namespace BelneNor.Converters;

internal class ObjectNotNullToGridLengthConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		var separatedParameters = parameter.ToString().Split(';');

		if (separatedParameters == null || separatedParameters.Length != 2)
		{
			throw new ArgumentException("Parameter must contain exactly two values and be semicolon-delimited.");
		}

		TypeConverter typeConverter = new GridLengthTypeConverter();
		GridLength valueNotNull = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[0]);
		GridLength valueIfNull = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[1]);

		// With "Auto;0", any non-null object gets Auto, even an empty string or false, and null
		// gets zero.
		return value is not null ? valueNotNull : valueIfNull;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}

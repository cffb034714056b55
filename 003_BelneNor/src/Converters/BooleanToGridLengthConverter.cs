/*
 * Returns one of two grid lengths for a bool, parsed from a parameter of exactly two
 * semicolon-delimited segments, true first.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BelneNor.Converters
{
	// Converts a boolean to a grid length (Useful for MAUI element inside a grid that need to change the width/Height)
	public class BooleanToGridLengthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var separatedParameters = parameter.ToString().Split(';');

			if (separatedParameters == null || separatedParameters.Length != 2)
			{
				throw new ArgumentException("Parameter must contain exactly two values and be semicolon-delimited.");
			}

			TypeConverter typeConverter = new GridLengthTypeConverter();
			// GridLengthTypeConverter accepts strings such as "Auto", "*", "2*" or "40". With
			// "Auto;0", true gives Auto and false gives an absolute zero that collapses the row or
			// column.
			GridLength valueTrue = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[0]);
			GridLength valueFalse = (GridLength)typeConverter.ConvertFromInvariantString(separatedParameters[1]);

			// The value must be a bool; null or any other type makes the cast throw.
			return (bool)value ? valueTrue : valueFalse;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

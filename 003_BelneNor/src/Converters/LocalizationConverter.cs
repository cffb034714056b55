/*
 * Localizes a bound key and falls back to the key itself when Localize returns nothing;
 * ConvertBack passes values through unchanged.
 */
using System;
using System.Globalization;
using BelneNor.ExtensionMethods;

namespace BelneNor.Converters
{
	public class LocalizationConverter : IValueConverter
	{
		public LocalizationConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A non-string value makes this cast throw, while null becomes an empty string below.
			var key = (string)value;

			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			var localizedString = key.Localize();

			return string.IsNullOrEmpty(localizedString) ? key : localizedString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}

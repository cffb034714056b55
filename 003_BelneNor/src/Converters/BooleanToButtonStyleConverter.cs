using System.Globalization;

namespace BelneNor.Converters
{
	// For MAUI element with style implicit in children (like a button with an image), the boolean converter will covert to one of two styles
	public class BooleanToButtonStyleConverter : IValueConverter
	{
		/// <summary>
		/// The parameter reads "TrueStyleKey;FalseStyleKey"; either part may be empty or the
		/// literal "null" to apply no style.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Style trueStyle = null;
			Style falseStyle = null;
			var styles = parameter?.ToString();

			if (!string.IsNullOrEmpty(styles))
			{
				var splitStyles = styles.Split(';');
				if (splitStyles.Length > 0 && !string.IsNullOrEmpty(splitStyles[0]))
				{
					// The indexer lookup throws when the key is missing from application
					// resources, so each key must be defined at app level.
					trueStyle = splitStyles[0].Equals("null", StringComparison.OrdinalIgnoreCase) ? null : (Style)Application.Current.Resources[splitStyles[0]];
				}

				if (splitStyles.Length > 1 && !string.IsNullOrEmpty(splitStyles[1]))
				{
					falseStyle = splitStyles[1].Equals("null", StringComparison.OrdinalIgnoreCase) ? null : (Style)Application.Current.Resources[splitStyles[1]];
				}
			}

			// The value must be a boxed bool; null or another type throws on the cast.
			return !(bool)value ? falseStyle : trueStyle;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System.Globalization;

namespace BelneNor.Converters
{
	// This converter gets two double values from the converter parameter (delimited by ';') and returns one or the other depending on the bool.
	public class BooleanToDoubleConverter : IValueConverter
	{
		/// <summary>
		/// The parameter must hold two invariant-culture numbers such as "1;0.5"; a non-bool value
		/// selects the second one.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var boolValue = value is bool && (bool)value;
			// A null parameter or one without a second part throws here or on the index below.
			var factors = parameter.ToString().Split(';');
			return double.Parse(boolValue ? factors[0] : factors[1], CultureInfo.InvariantCulture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

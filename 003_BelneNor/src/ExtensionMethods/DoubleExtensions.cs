/*
 * Formats a length given in inches in the app's current unit, converting to millimeters when
 * inches are not selected. It also rounds doubles toward negative infinity at a given number of
 * decimals.
 */
using CymeNia.Common.ExtensionMethods;

namespace BelneNor.ExtensionMethods
{
	public static class DoubleExtensions
	{
		public static string InchesToUnitOfMeasurementString(this double valueInInches, 
			int numberOfDigitsAfterDecimalForInches = 3, 
			int numberOfDigitsAfterDecimalForMillimeters = 2, 
			bool showInsignificantZeros = true,
			bool includeUnitOfMeasureSpecifier = false)
		{
			// '0' keeps trailing zeros and '#' drops them: with 3 digits, 1.5 prints as "1.500"
			// with "0.000" and as "1.5" with "0.###".
			var insignificantDigitsChar = showInsignificantZeros ? '0' : '#';

			double valueInSpecifiedUnitOfMeasurement;
			string formatSpecifier;

			string unitOfMeasurementString = string.Empty;
			if (AppSettings.IsUnitOfMeasureInInches)
			{
				formatSpecifier = "0." + new string(insignificantDigitsChar, numberOfDigitsAfterDecimalForInches);
				valueInSpecifiedUnitOfMeasurement = valueInInches;
			}
			else
			{
				formatSpecifier = "0." + new string(insignificantDigitsChar, numberOfDigitsAfterDecimalForMillimeters);
				valueInSpecifiedUnitOfMeasurement = valueInInches.InchesToMM();
			}

			if (includeUnitOfMeasureSpecifier)
			{
				// The symbol is localized and separated from the number by one space.
				unitOfMeasurementString = " " + (AppSettings.IsUnitOfMeasureInInches 
					? "Shared_Inch_Symbol".Localize() 
					: "Shared_Millimeter_Symbol".Localize());
			}

			// ToString uses the current culture, so the decimal separator follows the device
			// settings.
			return valueInSpecifiedUnitOfMeasurement.ToString(formatSpecifier) + unitOfMeasurementString;
		}

		public static double RoundDown(this double number, int decimalPlaces)
		{
			// This floors rather than truncates: 2.567 with 2 places gives 256.7, floored to 256,
			// so 2.56; -2.561 gives -256.1, floored to -257, so -2.57.
			return Math.Floor(number * Math.Pow(10, decimalPlaces)) / Math.Pow(10, decimalPlaces);
		}
	}

}

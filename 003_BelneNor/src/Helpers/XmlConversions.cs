/*
 * Reads typed values from XML attributes using the invariant culture. The lenient getters return a
 * default for a missing attribute, an empty value or unparsable text. GetAsDouble without a
 * default and GetAsInteger call Parse instead and throw on null or bad input. The element helpers
 * look attributes up by name and treat a missing one as null, empty or visible, depending on the
 * method.
 */
using System.Globalization;
using System.Xml.Linq;

namespace BelneNor.Helpers
{
	internal static class XmlConversions
	{
		public static bool GetAsBoolean(XAttribute attribute, bool defaultValue)
		{
			if (attribute == null)
			{
				return (defaultValue);
			}

			if (string.IsNullOrEmpty(attribute.Value))
			{
				return (defaultValue);
			}

			// Matching is case-insensitive on "true" and "false"; values such as "1" or "yes" fall
			// back to the default.
			if (bool.TryParse(attribute.Value, out var returnValue))
			{
				return (returnValue);
			}

			return (defaultValue);
		}

		public static double GetAsDouble(this XAttribute attribute)
		{
			// NumberStyles.Number allows a sign and thousands separators but no exponent:
			// "1,234.5" gives 1234.5, and "1e3" throws.
			return (double.Parse(attribute.Value, NumberStyles.Number, CultureInfo.InvariantCulture));
		}

		public static double GetAsDouble(this XAttribute attribute, double defaultValue)
		{
			if (attribute == null)
			{
				return (defaultValue);
			}

			if (string.IsNullOrEmpty(attribute.Value))
			{
				return (defaultValue);
			}

			if (double.TryParse(attribute.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double returnValue))
			{
				return (returnValue);
			}

			return (defaultValue);
		}

		/// <summary>
		/// Null covers an absent, empty or unparsable attribute, so callers cannot tell these cases
		/// apart.
		/// </summary>
		public static decimal? GetAsDecimal(XAttribute attribute)
		{
			if (attribute == null)
			{
				return (null);
			}

			if (string.IsNullOrEmpty(attribute.Value))
			{
				return (null);
			}

			if (decimal.TryParse(attribute.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var returnValue))
			{
				return (returnValue);
			}

			return (null);
		}

		public static int GetAsInteger(XAttribute attribute)
		{
			// Throws on a null attribute, empty text or a nonzero fractional part; "2.0" parses to
			// 2.
			return (int.Parse(attribute.Value, NumberStyles.Number, CultureInfo.InvariantCulture));
		}

		public static string GetAsString(XAttribute attribute)
		{
			if (attribute == null)
			{
				return (string.Empty);
			}

			if (string.IsNullOrEmpty(attribute.Value))
			{
				return (string.Empty);
			}

			return (attribute.Value);
		}

		public static string GetAttribute(XElement element, string attributeName)
		{
			if (element?.Attribute(attributeName) is not null)
			{
				// Returns the raw value, which may be empty; only a null element or a missing
				// attribute gives null.
				return element.Attribute(attributeName)?.Value;
			}

			return null;
		}

		public static string GetFormattedText(string description, double? value)
		{
			try
			{
				// {0} is replaced by the value in the current culture, and a null value formats as
				// empty. A malformed format such as "{1}" returns an empty string instead of
				// throwing.
				return string.Format(description ?? string.Empty, value);
			}
			catch
			{
				return string.Empty;
			}
		}

		public static string GetIdAttribute(this XElement element, string idAttributeName)
		{
			if (element?.Attribute(idAttributeName ?? string.Empty) is null)
			{
				return string.Empty;
			}

			// Braces are stripped anywhere in the value, so "{AB-12}" becomes "AB-12".
			return (element.Attribute(idAttributeName ?? string.Empty)?.Value.Replace("{", string.Empty).Replace("}", string.Empty));
		}

		public static bool GetIsVisibleAttribute(XElement element)
		{
			if (element?.Attribute("IsVisible") is null)
			{
				return true;
			}

			// Any value other than a case-insensitive "true", including "" or "1", gives false; a
			// null element or a missing attribute gives true.
			return (element.Attribute("IsVisible")?.Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) ?? true);
		}
	}
}

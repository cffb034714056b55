/*
 * Returns one of two Color resources for a bool, taking their keys from a semicolon-delimited
 * "trueKey;falseKey" parameter. Unlike BooleanToColorConverter, it accepts only resource keys and
 * not hex strings.
 */
using System;
using System.Globalization;

namespace BelneNor.Converters
{
    // Value returns a style color, Value fed in will determine which color style to display
    public class BooleanToStyleColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color trueStyle = null;
            Color falseStyle = null;
            var styles = parameter?.ToString();

            if (!string.IsNullOrEmpty(styles))
            {
                var splitStyles = styles.Split(';');
                if (splitStyles.Length > 0 && !string.IsNullOrEmpty(splitStyles[0]))
                {
                    // The cast requires the resource stored under that key to be a Color.
                    trueStyle = (Color)Application.Current.Resources[splitStyles[0]];
                }

                // A missing or empty segment leaves that color null, so "AccentColor;" yields
                // AccentColor for true and null for false.
                if (splitStyles.Length > 1 && !string.IsNullOrEmpty(splitStyles[1]))
                {
                    falseStyle = (Color)Application.Current.Resources[splitStyles[1]];
                }
            }

            return !(bool)value ? falseStyle : trueStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

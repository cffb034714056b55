/*
 * Picks one of two colors for a bool from a semicolon-delimited parameter of the form
 * "whenTrue;whenFalse", where each segment is a resource key or a hex color string. Either color
 * stays Transparent when it is not supplied.
 */
using System.Globalization;

namespace BelneNor.Converters
{
    // For MAUI element that needs to change the background color depending on the boolean value (Like a BoxView for example)
    public class BooleanToColorConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorTrue = Colors.Transparent;
            var colorFalse = Colors.Transparent;
            var styles = parameter?.ToString();
            if (!string.IsNullOrEmpty(styles))
            {
                var splitStyles = styles.Split(';');
                if (splitStyles.Length > 0)
                {
                    colorTrue = GetColorFromResources(splitStyles[0]);
                }

                // An absent or empty second segment leaves false Transparent, so a parameter of
                // "#FF0000" colors only the true state.
                if (splitStyles.Length > 1 && !string.IsNullOrEmpty(splitStyles[1]))
                {
                    colorFalse =GetColorFromResources(splitStyles[1]);
                }
            }

            return !(bool)value ? colorFalse : colorTrue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A resource lookup wins over parsing, and a resource that is not a Color yields null
        /// instead of falling back to Color.FromArgb.
        /// </summary>
        private Color GetColorFromResources(string key)
        {
            if (Application.Current.Resources.TryGetValue(key, out var resource))
            {
                return resource as Color;
            }

            return Color.FromArgb(key);
        }
    }
}

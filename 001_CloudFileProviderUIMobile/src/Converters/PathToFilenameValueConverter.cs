/*
 * Shows only the last segment of a bound path, such as a file or folder name.
 */
using System.Globalization;
using System.IO;

namespace CloudFileProvider.UI.Mobile.Converters
{
    public class PathToFilenameValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value must not be null, because ToString is called on it.
            return Path.GetFileName(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

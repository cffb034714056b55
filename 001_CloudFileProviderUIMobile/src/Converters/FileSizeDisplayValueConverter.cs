/*
 * Formats a byte count in binary units with one decimal place. It returns an empty string for
 * zero, negative or unconvertible input.
 */
using System;
using System.Globalization;

namespace CloudFileProvider.UI.Mobile.Converters
{
    internal class FileSizeDisplayValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing needs a boxed long; any other type throws here and is caught below.
                long input_bytes = (long)value;
                if (input_bytes <= 0)
                {
                    return string.Empty;
                }
                string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
                // The floor of log base 1024 picks the unit. For 1536 bytes the log is about 1.06,
                // so the index is 1, 1536/1024 = 1.5, and the result is "1.5KB".
                int index = (int)Math.Floor(Math.Log(input_bytes, 1024));
                double result = Math.Round(input_bytes / Math.Pow(1024, index), 1);
                return (Math.Sign(input_bytes) * result) + sizes[index];
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}

/*
 * Converts a System.Drawing.Color to a MAUI Color and wraps it in a SolidColorBrush; other input
 * yields null.
 */
using System;
using System.Globalization;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNiaColor = System.Drawing.Color;
using XfColor = Microsoft.Maui.Graphics.Color;

namespace BelneNor.Converters
{
    public class PeColorToXfSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not CymeNiaColor color)
            {
                return null;
            }
            return new SolidColorBrush(color.ToMauiColor());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse expects a MAUI Color rather than a brush, so any other value, a brush
            // included, gives null.
            return value is XfColor color ? color.ToCymeNiaColor() : (CymeNiaColor?)null;
        }
    }
}

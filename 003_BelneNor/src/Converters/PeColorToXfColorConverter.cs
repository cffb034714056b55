/*
 * Converts a System.Drawing.Color value to a MAUI Color and back through the ToMauiColor and
 * ToCymeNiaColor extensions. Input of any other type, null included, yields null in either
 * direction.
 */
using System;
using System.Globalization;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNiaColor = System.Drawing.Color;
using XfColor = Microsoft.Maui.Graphics.Color;

namespace BelneNor.Converters
{
    public class PeColorToXfColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not CymeNiaColor color)
            {
                return null;
            }
            return color.ToMauiColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is XfColor color ? color.ToCymeNiaColor() : (CymeNiaColor?)null;
        }
    }
}

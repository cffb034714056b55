using System.Globalization;

namespace BelneNor.Converters
{
    // converts boolean value to an image, Value fed in will determine which image to display
    public class BooleanToImageConverter: IValueConverter
    {
        /// <summary>
        /// The parameter holds two image file names separated by ';', true image first; a non-bool
        /// value picks the second.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value is bool && (bool)value;
            var imageSrc = parameter.ToString().Split(';');
            return ImageSource.FromFile(boolValue ? imageSrc[0] : imageSrc[1]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

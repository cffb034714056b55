using System.Globalization;
using BelneNor.ExtensionMethods;
using CymeNia.LabelPartsDB;

namespace BelneNor.Converters;

/// <summary>
/// Shows a part's page size ("width x length" in the user's unit of measure); anything but a part gives null.
/// </summary>
public class PartInfoToSizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is LabelPartInfo partInfo ? partInfo.ToPartDimensionsString() : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

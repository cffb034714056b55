using System.Globalization;
using CymeNia.LabelPartsDB;
using Microsoft.Maui.Controls;

namespace BelneNor.Converters;

internal class PartYNumberToPartNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A Y number names one of a part's related parts: that one's name is shown, else the
        // part's own. A missing or unknown Y number shows nothing.
        if (value is not string yNumber || string.IsNullOrWhiteSpace(yNumber))
        {
            return string.Empty;
        }

        LabelPartInfo part = Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true);
        if (part == null)
        {
            return string.Empty;
        }

        return part.RelatedParts.FirstOrDefault(rp => string.Equals(rp.YNumber, yNumber, StringComparison.OrdinalIgnoreCase))?.PartName
               ?? part.Name;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

using System.Globalization;

namespace BelneNor.Converters;

/// <summary>
/// Shows only the file name of a path (the open label's name in the page header); null gives null.
/// </summary>
public class FilePathToFileNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is string path ? Path.GetFileName(path) : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

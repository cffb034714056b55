// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CommunityToolkit.Maui.Converters;

/// <summary>
/// Turns true into false and false into true; usable in XAML as {toolkit:InvertedBoolConverter}.
/// </summary>
public class InvertedBoolConverter : IValueConverter, IMarkupExtension<InvertedBoolConverter>
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is bool b ? !b : throw new ArgumentException("Value must be a bool.", nameof(value));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Convert(value, targetType, parameter, culture);
    }

    public InvertedBoolConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}

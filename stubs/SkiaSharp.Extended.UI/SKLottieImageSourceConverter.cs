// Stand-in for the SkiaSharp.Extended.UI.Maui package (not served here), written from its callers.

using System.ComponentModel;
using System.Globalization;

namespace SkiaSharp.Extended.UI.Controls;

/// <summary>
/// Turns a file name written in XAML into an <see cref="SKFileLottieImageSource"/>.
/// </summary>
public class SKLottieImageSourceConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        => value is string file ? new SKFileLottieImageSource { File = file } : base.ConvertFrom(context, culture, value);
}

// Stand-in for the SkiaSharp.Extended.UI.Maui package (not served here), written from its callers.

using System.ComponentModel;

namespace SkiaSharp.Extended.UI.Controls;

/// <summary>
/// Where a Lottie animation comes from. XAML gives it as a file name.
/// </summary>
[TypeConverter(typeof(SKLottieImageSourceConverter))]
public abstract class SKLottieImageSource
{
}

// Stand-in for the SkiaSharp.Extended.UI.Maui package (not served here), written from its callers.

namespace SkiaSharp.Extended.UI.Controls;

/// <summary>
/// A Lottie animation in an app file, named by <see cref="File"/>.
/// </summary>
public class SKFileLottieImageSource : SKLottieImageSource
{
    public string? File { get; set; }
}

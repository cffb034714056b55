// Stand-in for the SkiaSharp.Extended.UI.Maui package (not served here), written from its callers.

using Microsoft.Maui.Controls;

namespace SkiaSharp.Extended.UI.Controls;

/// <summary>
/// A view that plays a Lottie animation. No Lottie player is served here, so the view keeps what it
/// is told and shows nothing.
/// </summary>
public class SKLottieView : View
{
    public SKLottieImageSource? Source { get; set; }

    /// <summary>
    /// How often the animation repeats; -1 repeats for ever.
    /// </summary>
    public int RepeatCount { get; set; }

    public bool IsAnimationEnabled { get; set; } = true;
}

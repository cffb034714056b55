// Stand-in for Mono.Android's Android.Graphics.PaintHinting (font hinting of a paint; SkiaSharp draws the same either way).
namespace Android.Graphics
{
    public enum PaintHinting
    {
        Off = 0, On = 1,
    }
}

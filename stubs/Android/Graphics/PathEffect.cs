// Stand-in for Mono.Android's Android.Graphics.PathEffect.
namespace Android.Graphics
{
    public class PathEffect : Java.Lang.Object
    {
        internal SkiaSharp.SKPathEffect Sk { get; set; }
    }
}

// Stand-in for Mono.Android's Android.Graphics.Rect.
namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        internal SkiaSharp.SKRect ToSk() => new SkiaSharp.SKRect(Left, Top, Right, Bottom);
    }
}

// Stand-in for Mono.Android's Android.Graphics.RectF.
namespace Android.Graphics
{
    public class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public float CenterX() => (Left + Right) / 2;
        public float CenterY() => (Top + Bottom) / 2;
        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        internal SkiaSharp.SKRect ToSk() => new SkiaSharp.SKRect(Left, Top, Right, Bottom);
        internal static RectF FromSk(SkiaSharp.SKRect r) => new RectF(r.Left, r.Top, r.Right, r.Bottom);
    }
}

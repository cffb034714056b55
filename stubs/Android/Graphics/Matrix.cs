// Stand-in for Mono.Android's Android.Graphics.Matrix, over SkiaSharp's SKMatrix.
namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        internal SkiaSharp.SKMatrix Value = SkiaSharp.SKMatrix.Identity;

        public bool PostRotate(float degrees) { Value = Value.PostConcat(SkiaSharp.SKMatrix.CreateRotationDegrees(degrees)); return true; }
        public bool PostRotate(float degrees, float px, float py) { Value = Value.PostConcat(SkiaSharp.SKMatrix.CreateRotationDegrees(degrees, px, py)); return true; }
        public bool PostScale(float sx, float sy) { Value = Value.PostConcat(SkiaSharp.SKMatrix.CreateScale(sx, sy)); return true; }
        public bool PostTranslate(float dx, float dy) { Value = Value.PostConcat(SkiaSharp.SKMatrix.CreateTranslation(dx, dy)); return true; }
        public bool PreRotate(float degrees, float px, float py) { Value = Value.PreConcat(SkiaSharp.SKMatrix.CreateRotationDegrees(degrees, px, py)); return true; }
        public void SetRotate(float degrees, float px, float py) => Value = SkiaSharp.SKMatrix.CreateRotationDegrees(degrees, px, py);
        public void SetRotate(float degrees) => Value = SkiaSharp.SKMatrix.CreateRotationDegrees(degrees);

        public bool MapRect(RectF dst, RectF src)
        {
            var r = Value.MapRect(src.ToSk());
            dst.Set(r.Left, r.Top, r.Right, r.Bottom);
            // True only without skew terms, so a 90° rotation gives false here, though Android
            // gives true because its result is still a rectangle.
            return Value.SkewX == 0 && Value.SkewY == 0;
        }

        public bool MapRect(RectF rect) => MapRect(rect, new RectF(rect.Left, rect.Top, rect.Right, rect.Bottom));
    }
}

// Stand-in for Mono.Android's Android.Graphics.Canvas, over SkiaSharp's SKCanvas drawing into a bitmap.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        readonly SkiaSharp.SKCanvas _canvas;
        readonly SkiaSharp.SKBitmap _target;

        /// <summary>
        /// Draws into a hidden 1×1 bitmap; Android's empty canvas has no bitmap until one is set.
        /// </summary>
        public Canvas() : this(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888))
        {
        }

        public Canvas(Bitmap bitmap)
        {
            _target = bitmap.Sk;
            _canvas = new SkiaSharp.SKCanvas(_target);
        }

        public int Width => _target.Width;
        public int Height => _target.Height;

        public int Save() => _canvas.Save();
        public void Restore() => _canvas.Restore();
        public void RestoreToCount(int saveCount) => _canvas.RestoreToCount(saveCount);
        public int SaveCount => _canvas.SaveCount;

        public int SaveLayerAlpha(float left, float top, float right, float bottom, int alpha)
        {
            using var paint = new SkiaSharp.SKPaint { Color = new SkiaSharp.SKColor(0, 0, 0, (byte)alpha) };
            return _canvas.SaveLayer(new SkiaSharp.SKRect(left, top, right, bottom), paint);
        }

        public void Rotate(float degrees) => _canvas.RotateDegrees(degrees);
        public void Rotate(float degrees, float px, float py) => _canvas.RotateDegrees(degrees, px, py);
        public void Translate(float dx, float dy) => _canvas.Translate(dx, dy);
        public void Scale(float sx, float sy) => _canvas.Scale(sx, sy);
        public void Scale(float sx, float sy, float px, float py) => _canvas.Scale(sx, sy, px, py);
        public void Concat(Matrix matrix) => _canvas.Concat(matrix.Value);

        /// <summary>
        /// Always true here, while Android gives false when the clip becomes empty; the same holds
        /// for every ClipRect overload.
        /// </summary>
        public bool ClipRect(Rect rect) { _canvas.ClipRect(rect.ToSk()); return true; }
        public bool ClipRect(RectF rect) { _canvas.ClipRect(rect.ToSk()); return true; }
        public bool ClipRect(float left, float top, float right, float bottom) { _canvas.ClipRect(new SkiaSharp.SKRect(left, top, right, bottom)); return true; }

        public bool ClipRect(RectF rect, Region.Op op)
        {
            _canvas.ClipRect(rect.ToSk(), op == Region.Op.Difference ? SkiaSharp.SKClipOperation.Difference : SkiaSharp.SKClipOperation.Intersect);
            return true;
        }

        public bool ClipRect(Rect rect, Region.Op op)
        {
            _canvas.ClipRect(rect.ToSk(), op == Region.Op.Difference ? SkiaSharp.SKClipOperation.Difference : SkiaSharp.SKClipOperation.Intersect);
            return true;
        }

        void Draw(Paint paint, Action<SkiaSharp.SKPaint> draw)
        {
            using var sk = paint.ToSk();
            draw(sk);
        }

        public void DrawColor(Color color) => _canvas.Clear(color.ToSk());
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Draw(paint, p => _canvas.DrawLine(startX, startY, stopX, stopY, p));
        public void DrawRect(RectF rect, Paint paint) => Draw(paint, p => _canvas.DrawRect(rect.ToSk(), p));
        public void DrawRect(Rect rect, Paint paint) => Draw(paint, p => _canvas.DrawRect(rect.ToSk(), p));
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Draw(paint, p => _canvas.DrawRect(new SkiaSharp.SKRect(left, top, right, bottom), p));
        public void DrawOval(RectF oval, Paint paint) => Draw(paint, p => _canvas.DrawOval(oval.ToSk(), p));
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => Draw(paint, p => _canvas.DrawRoundRect(rect.ToSk(), rx, ry, p));
        public void DrawPath(Path path, Paint paint) => Draw(paint, p => _canvas.DrawPath(path.Sk, p));
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Draw(paint, p => _canvas.DrawCircle(cx, cy, radius, p));

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using var p = paint?.ToSk();
            _canvas.DrawBitmap(bitmap.Sk, left, top, p);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            using var p = paint?.ToSk();
            _canvas.DrawBitmap(bitmap.Sk, src?.ToSk() ?? new SkiaSharp.SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSk(), p);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            using var p = paint?.ToSk();
            _canvas.DrawBitmap(bitmap.Sk, src?.ToSk() ?? new SkiaSharp.SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSk(), p);
        }

        public void DrawText(string text, float x, float y, Paint paint) => DrawText(text, 0, text.Length, x, y, paint);

        /// <summary>
        /// UnderlineText and StrikeThruText are not drawn.
        /// </summary>
        public void DrawText(string text, int start, int end, float x, float y, Paint paint)
        {
            using var p = paint.ToSk();
            using var font = paint.ToSkFont();
            var align = paint.TextAlign switch { Paint.Align.Center => SkiaSharp.SKTextAlign.Center, Paint.Align.Right => SkiaSharp.SKTextAlign.Right, _ => SkiaSharp.SKTextAlign.Left };
            _canvas.DrawText(text.Substring(start, end - start), x, y, align, font, p);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _canvas.Dispose();
        }
    }
}

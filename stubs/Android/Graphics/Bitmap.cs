// Stand-in for Mono.Android's Android.Graphics.Bitmap, over SkiaSharp's SKBitmap (premultiplied BGRA here).
namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat
        {
            Jpeg = 0, Png = 1, Webp = 2,
        }

        public enum Config
        {
            Alpha8 = 1, Rgb565 = 3, Argb4444 = 4, Argb8888 = 5,
        }

        internal Bitmap(SkiaSharp.SKBitmap sk)
        {
            Sk = sk;
        }

        internal SkiaSharp.SKBitmap Sk { get; private set; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;
        public int Density { get; set; } = 160;
        public bool IsRecycled => Sk == null;
        public int ByteCount => Sk.ByteCount;

        /// <summary>
        /// config is not read: every bitmap is premultiplied BGRA, which is why GetConfig gives
        /// Argb8888.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var sk = new SkiaSharp.SKBitmap(width, height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul);
            sk.Erase(SkiaSharp.SKColors.Transparent);
            return new Bitmap(sk);
        }

        public static Bitmap CreateBitmap(Bitmap src) => new Bitmap(src.Sk.Copy());

        public Config GetConfig() => Config.Argb8888;

        /// <summary>
        /// Both arguments are ignored; the copy keeps the source's pixel format.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Sk.Copy());

        /// <summary>
        /// filter is not read here, while Android filters the scaled pixels when it is true.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = (m?.Value ?? SkiaSharp.SKMatrix.Identity).MapRect(new SkiaSharp.SKRect(0, 0, width, height));
            var result = new SkiaSharp.SKBitmap((int)Math.Ceiling(bounds.Width), (int)Math.Ceiling(bounds.Height), SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul);
            result.Erase(SkiaSharp.SKColors.Transparent);
            using (var canvas = new SkiaSharp.SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                if (m != null)
                    canvas.Concat(m.Value);
                canvas.DrawBitmap(source.Sk, new SkiaSharp.SKRect(x, y, x + width, y + height), new SkiaSharp.SKRect(0, 0, width, height));
            }
            return new Bitmap(result);
        }

        public int GetPixel(int x, int y) => (int)(uint)Sk.GetPixel(x, y);

        public void SetPixel(int x, int y, int color) => Sk.SetPixel(x, y, (SkiaSharp.SKColor)(uint)color);

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    pixels[offset + row * stride + col] = GetPixel(x + col, y + row);
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    SetPixel(x + col, y + row, pixels[offset + row * stride + col]);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Jpeg ? SkiaSharp.SKEncodedImageFormat.Jpeg : format == CompressFormat.Webp ? SkiaSharp.SKEncodedImageFormat.Webp : SkiaSharp.SKEncodedImageFormat.Png;
            using var data = Sk.Encode(skFormat, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }

        public void Recycle()
        {
            Sk?.Dispose();
            Sk = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Recycle();
        }
    }
}

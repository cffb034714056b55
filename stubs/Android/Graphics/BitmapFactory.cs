// Stand-in for Mono.Android's Android.Graphics.BitmapFactory, decoding with SkiaSharp.
namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public bool InScaled { get; set; } = true;
            public bool InMutable { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        /// <summary>Null when the stream holds no image; with InJustDecodeBounds only the options are filled.</summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            // Android leaves the caller's stream open (the codec is handed a wrapper that does not close it)
            using var codec = SkiaSharp.SKCodec.Create(new SkiaSharp.SKManagedStream(stream is { CanSeek: true } ? stream : Copy(stream), false));
            if (codec == null)
                return null;
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                if (opts.InJustDecodeBounds)
                    return null;
            }
            // InPreferredConfig, InScaled and InMutable are not read, and outPadding is never
            // filled.
            var bitmap = SkiaSharp.SKBitmap.Decode(codec);
            // Any sample size divides here, while Android rounds it down to a power of two, so 3
            // gives a third of the size here and half on Android.
            var sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (sample > 1 && bitmap != null)
            {
                var scaled = bitmap.Resize(new SkiaSharp.SKImageInfo(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample)), SkiaSharp.SKSamplingOptions.Default);
                bitmap.Dispose();
                bitmap = scaled;
            }
            return bitmap == null ? null : new Bitmap(bitmap);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            using var stream = System.IO.File.OpenRead(pathName);
            return DecodeStream(stream);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));

        static Stream Copy(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }
    }
}

/*
 * Registers test versions of the image services in a SimpleInjector container and passes it to
 * DI.Init, so any code that resolves IBitmapImage, IImageCache<IBitmapImage> or IDevice gets the
 * classes below. MakeImage builds the bytes that TestBitmapImage reads back: the first two Int32
 * values become PixelWidth and PixelHeight. Save and ImageAsPng return exactly the bytes that were
 * loaded. Register has to run before anything resolves these services.
 */
using CymeNia.Common;
using CymeNia.UDF;
using SharedCommonUtilities;
using SimpleInjector;

namespace BelneNor.Tests.Udf;

/// <summary>
/// The services an image entity resolves, in test form: a "bitmap" is 8 bytes of width and height
/// followed by anything, and its encoded form is the bytes it was loaded from.
/// </summary>
internal static class UdfTestServices
{
    public static void Register()
    {
        var container = new Container();
        // With auto-verification off, the container does not verify every registration on first
        // use, so only the services that are actually resolved get built.
        container.Options.EnableAutoVerification = false;
        // Register uses the transient lifestyle, so each resolve gives a new TestBitmapImage and
        // loaded images never share their data.
        container.Register<IBitmapImage, TestBitmapImage>();
        // One cache lives as long as the container, so an image added through one resolve is seen
        // by every later one.
        container.RegisterSingleton<IImageCache<IBitmapImage>, TestImageCache>();
        container.RegisterInstance<IDevice>(new TestDevice());
        DI.Init(container);
    }

    /// <summary>
    /// Builds a 24-byte image: width in bytes 0 to 3 and height in bytes 4 to 7, in BitConverter's
    /// byte order, then 16 bytes of fill. For example, MakeImage(3, 2, 0xFF) loads back as
    /// PixelWidth 3 and PixelHeight 2.
    /// </summary>
    public static byte[] MakeImage(int pixelWidth, int pixelHeight, byte fill)
    {
        var bytes = new byte[8 + 16];
        BitConverter.GetBytes(pixelWidth).CopyTo(bytes, 0);
        BitConverter.GetBytes(pixelHeight).CopyTo(bytes, 4);
        Array.Fill(bytes, fill, 8, 16);
        return bytes;
    }

    private class TestBitmapImage : IBitmapImage
    {
        private byte[] _data = Array.Empty<byte>();

        public bool IsSupportedFileFormat(string filePath) => filePath.EndsWith(".tbmp", StringComparison.OrdinalIgnoreCase);
        public void LoadBitmap(Stream imageStream) => LoadBitmap(imageStream, 0, 0);

        /// <summary>
        /// Copies the whole stream into memory and reads the size from its first 8 bytes, ignoring
        /// the width and height arguments. A stream shorter than 8 bytes makes ToInt32 throw.
        /// </summary>
        public void LoadBitmap(Stream imageStream, int pixelWidth, int pixelHeight)
        {
            using var copy = new MemoryStream();
            imageStream.CopyTo(copy);
            _data = copy.ToArray();
            PixelWidth = BitConverter.ToInt32(_data, 0);
            PixelHeight = BitConverter.ToInt32(_data, 4);
        }

        public void InitializeFromImage(object nativeImage) => throw new NotSupportedException();
        /// <summary>
        /// Writes the loaded bytes unchanged whatever the format or quality, so a save followed by
        /// a load gives back the same image.
        /// </summary>
        public void Save(CompressedImageFormat format, Stream target, float quality = 1f) => target.Write(_data);
        public object GetBitmap() => _data;
        public byte[] ImageAsPng => _data;
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public double DpiX => 100;
        public double DpiY => 100;
        public void Dispose() { }
    }

    private class TestImageCache : IImageCache<IBitmapImage>
    {
        /// <summary>
        /// Uses the dictionary's default ordinal, case-sensitive keys. AddImage replaces any entry
        /// under the same key, and GetImage throws KeyNotFoundException for a missing key.
        /// </summary>
        private readonly Dictionary<string, IBitmapImage> _images = new();
        public void AddImage(string key, IBitmapImage image) => _images[key] = image;
        public void RemoveImage(string key) => _images.Remove(key);
        public void Clear() => _images.Clear();
        public bool HasImage(string key) => _images.ContainsKey(key);
        public IBitmapImage GetImage(string key) => _images[key];
        public IEnumerable<string> GetImageKeys() => _images.Keys;
    }

    /// <summary>
    /// Acts as both the device and its display. Width and Height are zero and the density is 96 per
    /// inch, so WidthRequestInInches(2) gives 192.
    /// </summary>
    private class TestDevice : IDevice, IDisplay
    {
        public IDisplay Display => this;
        public double Xdpi => 96;
        public double Ydpi => 96;
        public double Scale => 1;
        public double Height => 0;
        public double Width => 0;
        public double WidthRequestInInches(double inches) => inches * Xdpi;
        public bool IsPortraitOrientation => true;
        public bool IsDroid() => true;
        public bool IsiOS() => false;
    }
}

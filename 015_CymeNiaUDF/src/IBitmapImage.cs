/*
 * Platform bitmap wrapper: loads from a stream, optionally at a pixel size, or from a native
 * image; saves as PNG or JPEG with quality defaulting to 1; reports PNG bytes, pixel size and DPI.
 */
using System;
using System.IO;

namespace CymeNia.UDF
{
    public interface IBitmapImage : IDisposable
    {
        bool IsSupportedFileFormat(string filePath);
        void LoadBitmap(Stream imageStream);
        void LoadBitmap(Stream imageStream, int pixelWidth, int pixelHeight);
        void InitializeFromImage(object nativeImage);
        void Save(CompressedImageFormat format, Stream target, float quality = 1f);
        object GetBitmap();

        byte[] ImageAsPng { get; }

        int PixelWidth { get; }

        int PixelHeight { get; }

        double DpiX { get; }

        double DpiY { get; }
    }
}

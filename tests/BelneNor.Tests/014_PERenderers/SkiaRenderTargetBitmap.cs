/*
 * Wraps a SkiaSharp bitmap as the renderers' raster target, sized in whole pixels and cleared to
 * transparent. Its pixels are handed back as 32-bit integers, so tests can compare them.
 */
using PE.Renderers;
using SkiaSharp;

namespace BelneNor.Tests.Renderers;

/// <summary>
/// Test render target: a SkiaSharp bitmap of the size and resolution asked for.
/// </summary>
internal sealed class SkiaRenderTargetBitmap : RasterizedRenderTargetBitmap
{
    public SkiaRenderTargetBitmap(double width, double height, double dpiX, double dpiY)
        : base(width, height, dpiX, dpiY)
    {
        // Width and height are truncated, so 10.9 gives 10 pixels. Each pixel is four bytes with
        // premultiplied alpha.
        Bitmap = new SKBitmap((int)width, (int)height, SKColorType.Bgra8888, SKAlphaType.Premul);
        Bitmap.Erase(SKColors.Transparent);
    }

    public SKBitmap Bitmap { get; }

    public override object NativeBitmap => Bitmap;

    public override void GetBitmapPixelValues(out byte[] byteBmpPixels, out int[] intBmpPixels)
    {
        byteBmpPixels = null;
        // Only the int array is filled. Each SKColor's packed ARGB value is reinterpreted as int,
        // so an opaque colour, with alpha 0xFF in the top byte, comes out negative.
        intBmpPixels = Bitmap.Pixels.Select(p => (int)(uint)p).ToArray();
    }

    public override int GetBitmapWidth() => Bitmap.Width;

    /// <summary>
    /// Writes the rectangle row by row into pixels from index 0, so the array needs at least Width
    /// × Height entries.
    /// </summary>
    public override void CopyPixels(Int32Rect sourceRect, int[] pixels, int stride, int offset)
    {
        int i = 0;
        for (int y = sourceRect.Y; y < sourceRect.Y + sourceRect.Height; y++)
            for (int x = sourceRect.X; x < sourceRect.X + sourceRect.Width; x++)
                pixels[i++] = (int)(uint)Bitmap.GetPixel(x, y);
    }

    public override void Dispose() => Bitmap.Dispose();
}

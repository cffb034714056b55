/*
 * Builds SkiaSharp render targets and drawing contexts for the renderers under test. A context
 * made from a size first creates a SkiaRenderTargetBitmap, then draws into that bitmap's SKBitmap
 * at the same DPI.
 */
using PE.Renderers;

namespace BelneNor.Tests.Renderers;

/// <summary>
/// Test factory of SkiaSharp surfaces (the app registers its Android one).
/// </summary>
internal sealed class SkiaDrawingContextFactory : IDrawingContextFactory
{
    /// <summary>
    /// Drawing visuals are not offered. Callers must take the bitmap path instead.
    /// </summary>
    public DrawingVisual CreateDrawingVisual(double width, double height, double dpiX, double dpiY) =>
        throw new NotSupportedException();

    public DrawingContext CreateDrawingContext(double width, double height, double dpiX, double dpiY) =>
        CreateDrawingContext(CreateRenderTargetBitmap(width, height, dpiX, dpiY));

    public DrawingContext CreateDrawingContext(RenderTargetBitmap renderTargetBitmap)
    {
        // Only bitmaps made by CreateRenderTargetBitmap here can be passed in. Any other
        // RenderTargetBitmap fails this cast with InvalidCastException.
        var target = (SkiaRenderTargetBitmap)renderTargetBitmap;
        return new SkiaDrawingContext(target.Bitmap, target.DpiX, target.DpiY);
    }

    public RenderTargetBitmap CreateRenderTargetBitmap(double width, double height, double dpiX, double dpiY) =>
        new SkiaRenderTargetBitmap(width, height, dpiX, dpiY);
}

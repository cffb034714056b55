/*
 * Creates drawing visuals, drawing contexts and render-target bitmaps from width, height and DPI,
 * or a context over a bitmap.
 */
namespace PE.Renderers;

public interface IDrawingContextFactory
{
    DrawingVisual CreateDrawingVisual(double width, double height, double dpiX, double dpiY);
    DrawingContext CreateDrawingContext(double width, double height, double dpiX, double dpiY);
    DrawingContext CreateDrawingContext(RenderTargetBitmap renderTargetBitmap);
    RenderTargetBitmap CreateRenderTargetBitmap(double width, double height, double dpiX, double dpiY);
}

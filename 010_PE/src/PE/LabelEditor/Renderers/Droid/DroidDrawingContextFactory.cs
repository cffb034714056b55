/*
 * Creates the Android drawing objects for the renderer. Contexts either own a blank canvas or draw
 * straight into the bitmap held by a DroidRenderTargetBitmap, which this factory also makes.
 */
using PE.Renderers;

namespace PE.LabelEditor.Renderers.Droid
{
    public class DroidDrawingContextFactory : IDrawingContextFactory
    {
        public DrawingVisual CreateDrawingVisual(double width, double height, double dpiX, double dpiY)
        {
            return new DroidDrawingVisual(width, height, dpiX, dpiY);
        }

        public DrawingContext CreateDrawingContext(double width, double height, double dpiX, double dpiY)
        {
            return new DroidDrawingContext(width, height, dpiX, dpiY);
        }

        public DrawingContext CreateDrawingContext(RenderTargetBitmap renderTargetBitmap)
        {
            // Any other render target type is rejected, because the context has to draw into the
            // native Android bitmap.
            bool isJustInCase = renderTargetBitmap is DroidRenderTargetBitmap;
            if (!isJustInCase)
            {
                throw new System.ArgumentException("Need A DroidRenderTargetBitmap");
            }
            DroidRenderTargetBitmap droidRTB = renderTargetBitmap as DroidRenderTargetBitmap;
            double width = droidRTB.Width;
            double height = droidRTB.Height;
            double dpiX = droidRTB.DpiX;
            double dpiY = droidRTB.DpiY;
            // The context shares the target's bitmap and will not recycle it, so the target stays
            // its owner.
            return new DroidDrawingContext(droidRTB.Bitmap, width, height, dpiX, dpiY);
        }

        public RenderTargetBitmap CreateRenderTargetBitmap(double width, double height, double dpiX, double dpiY)
        {
            // Size and DPI values are truncated to int, so a width of 99.9 gives 99.
            return new DroidRenderTargetBitmap((int)width, (int)height, (int)dpiX, (int)dpiY, PixelFormats.Pbgra32);
        }
    }
}

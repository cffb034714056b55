/*
 * Abstract render target bitmap that fixes its width, height and horizontal and vertical DPI at
 * construction and leaves the underlying platform bitmap object to subclasses through
 * NativeBitmap.
 */
namespace PE.Renderers
{
    public abstract class RasterizedRenderTargetBitmap:RenderTargetBitmap
    {
        public RasterizedRenderTargetBitmap(double w, double h, double dpix, double dpiy)
        {
            Width = w;
            Height = h;
            DpiX = dpix;
            DpiY = dpiy;
        }

        public double Width { get;private set; }
        public double Height { get; private set; }
        public double DpiX { get; private set; }
        public double DpiY { get; private set; }

        public abstract object NativeBitmap
        {
            get;
        }
    }
}

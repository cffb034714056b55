/*
 * Stores its size and DPI and hands them to a new Android drawing context each time one is opened.
 */
using PE.Renderers;

namespace PE.LabelEditor.Renderers.Droid
{
    public class DroidDrawingVisual : DrawingVisual
    {
        double _w;
        double _h;
        double _dpix;
        double _dpiy;

        public DroidDrawingVisual(double w, double h, double dpix, double dpiy)
        {
            _w = w;
            _h = h;
            _dpix = dpix;
            _dpiy = dpiy;
        }

        public override DrawingContext RenderOpen()
        {
            return new DroidDrawingContext(_w, _h, _dpix, _dpiy);
        }
    }
}

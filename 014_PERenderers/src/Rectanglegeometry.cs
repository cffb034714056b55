/*
 * A geometry that only stores a System.Drawing rectangle for drawing code to read; appending it to
 * a path adds nothing.
 */
using System.Drawing;

namespace PE.Renderers
{
    public class RectangleGeometry : Microsoft.Maui.Controls.Shapes.Geometry
    {
        public System.Drawing.RectangleF Rect { get; private set; }
        public RectangleGeometry() { }
        public RectangleGeometry(System.Drawing.RectangleF rect)
        {
            this.Rect = rect;
        }

        public override void AppendPath(Microsoft.Maui.Graphics.PathF path)
        {
        }
    }

}

/*
 * Scales rectangles about an optional centre point, using factors and a centre fixed at
 * construction. TransformRect edits a rectangle in place. TransformBounds runs it on a copy and
 * returns the result, leaving the caller's rectangle unchanged.
 */
using CymeNia.Common.ExtensionMethods;

namespace PE.Renderers
{
    public class ScaleTransform : Microsoft.Maui.Controls.Shapes.Transform
    {
        double _ScaleX;
        public double ScaleX
        {
            get
            {
                return _ScaleX;
            }
        }

        double _ScaleY;
        public double ScaleY
        {
            get
            {
                return _ScaleY;
            }
        }

        double _CenterX;
        public double CenterX
        {
            get
            {
                return _CenterX;
            }
        }

        double _CenterY;
        public double CenterY
        {
            get
            {
                return _CenterY;
            }
        }

        public ScaleTransform(double scaleX, double scaleY, double centerX, double centerY)
        {
            _ScaleX = scaleX;
            _ScaleY = scaleY;
            _CenterX = centerX;
            _CenterY = centerY;
        }

        /// <summary>
        /// Empty rectangles, those with zero or negative width or height, are returned untouched.
        /// With a non-zero centre, the rectangle is shifted so the centre sits at the origin,
        /// scaled, then shifted back; for example, centre (10, 10) moves a rectangle at (12, 10) to
        /// (2, 0) before scaling.
        /// </summary>
        public void TransformRect(ref System.Drawing.RectangleF rect)
        {
            if (rect.IsEmpty)
            {
                return;
            }

            double scaleX = ScaleX;
            double scaleY = ScaleY;
            double centerX = CenterX;
            double centerY = CenterY;
            bool hasCenter = (centerX != 0.0) || (centerY != 0.0);
            if (hasCenter)
            {
                rect.X -=(float)centerX;
                rect.Y -= (float)centerY;
            }
            rect =  rect.Scale(scaleX,scaleY);
            if (hasCenter)
            {
                rect.X += (float)centerX;
                rect.Y += (float)centerY;
            }

        }

        public System.Drawing.RectangleF TransformBounds(System.Drawing.RectangleF original)
        {
            System.Drawing.RectangleF newRectF = original;
            TransformRect(ref newRectF);
            return newRectF;
        }
    }
}

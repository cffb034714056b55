/*
 * Converts a System.Drawing RectangleF into an Android RectF by turning the width and height into
 * right and bottom edges.
 */
using System.Drawing;
using Android.Graphics;
using RectF = Android.Graphics.RectF;

namespace PE.LabelEditor.Renderers.Droid
{
    public static class RectangleExtensions
    {
        public static RectF ToNativeRectF(this RectangleF rect)
        {
            return new RectF(rect.Left, rect.Top, (rect.Left + rect.Width), (rect.Top + rect.Height));
        }
    }
}

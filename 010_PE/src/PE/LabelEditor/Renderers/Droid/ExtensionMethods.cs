/*
 * Converts MAUI rectangles to Android RectF and computes the axis-aligned bounds of a rectangle
 * after rotation.
 */
using Android.Graphics;
using RectF = Android.Graphics.RectF;

namespace PE.LabelEditor.Renderers.Droid
{
    public static class ExtensionMethods
    {
        public static RectF ToNativeRectF(this Microsoft.Maui.Graphics.Rect rect)
        {
            // RectF takes left, top, right and bottom, so right and bottom are derived from the
            // width and height.
            return new RectF((float)rect.Left, (float)rect.Top, (float)(rect.Left + rect.Width), (float)(rect.Top + rect.Height));
        }

        public static RectF RotateBounds(this RectF bounds, double degrees)
        {
            Matrix rotationMatrix = new Matrix();
            // The angle is truncated to whole degrees (45.9 becomes 45), and the rotation is about
            // the origin, not the rectangle's centre.
            rotationMatrix.SetRotate((int)degrees);

            RectF rotatedBounds = new RectF();
            // MapRect stores the axis-aligned bounding box of the rotated corners in
            // rotatedBounds.
            rotationMatrix.MapRect(rotatedBounds, bounds);

            return rotatedBounds;
        }
    }
}

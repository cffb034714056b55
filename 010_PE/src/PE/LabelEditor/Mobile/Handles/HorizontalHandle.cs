/*
 * A side handle that resizes only horizontally. It clamps a dragged X away from the anchor and
 * scales the shape's width by the ratio of new to old distance from the anchor, leaving the height
 * unchanged.
 */
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;

// ReSharper disable once CheckNamespace
namespace PE.LabelEditor.Mobile.Handles
{
  public class HorizontalHandle : HandleBase
    {
        public HorizontalHandle(Shapes.ShapeBase shape, HandleType handleType, Color handleColor, Color secondaryHandleColor, double zoom) : base(shape, handleType, handleColor, secondaryHandleColor, zoom)
        {
        }

        public override Point Constrain(Point point)
        {
            // Only X is checked; Y passes through unchanged.
            if (DoesValueCrossAnchor(point.X, Location.X, AnchorPoint.X))
            {
                point.X = CalcValueNearAnchor(Location.X, AnchorPoint.X);
            }

            return point;
        }

        public override Rect CalculateShapeBoundsBasedOnNewHandleLocation(Point point, Size labelSize)
        {
            var oldLocation = Location;

            double resizeX;

            // Anchor X 10, old 110, new 60 gives a factor of 0.5; a zero old or new distance
            // counts as 1.
            var numerator = point.X - AnchorPoint.X;
            var denominator = oldLocation.X - AnchorPoint.X;

            if (denominator == 0)
                resizeX = 1;
            else
                resizeX = numerator / denominator;

            if (numerator == 0)
                resizeX = 1;

            // A vertical factor of 1 keeps the height; the shared routine still handles rotation
            // and anchor placement.
            var shapeBounds = CalculateResizeShapeBounds(resizeX, 1, AnchorPoint);

            // Only the X of Location moves, so the next step is measured from the new X.
            Location = new Point(point.X, Location.Y);

            return shapeBounds;
        }
    }
}

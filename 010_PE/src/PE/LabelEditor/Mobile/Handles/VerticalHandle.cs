/*
 * A side handle that resizes only vertically. It clamps a dragged Y away from the anchor and
 * scales the shape's height by the ratio of new to old distance from the anchor, leaving the width
 * unchanged.
 */
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;

// ReSharper disable once CheckNamespace
namespace PE.LabelEditor.Mobile.Handles
{
	public class VerticalHandle : HandleBase
	{
        public VerticalHandle(Shapes.ShapeBase shape, HandleType handleType, Color handleColor, Color secondaryHandleColor, double zoom) : base(shape, handleType, handleColor, secondaryHandleColor, zoom)
        {
        }

        public override Point Constrain(Point point)
        {
            // Only Y is checked; X passes through unchanged.
            if (DoesValueCrossAnchor(point.Y, Location.Y, AnchorPoint.Y))
            {
                point.Y = CalcValueNearAnchor(Location.Y, AnchorPoint.Y);
            }

            return point;
        }

        public override Rect CalculateShapeBoundsBasedOnNewHandleLocation(Point point, Size labelSize)
        {
            var oldLocation = Location;

            double resizeY;

            // Anchor Y 0, old 40, new 80 gives a factor of 2; a zero old or new distance counts as
            // 1.
            var numerator = point.Y - AnchorPoint.Y;
            var denominator = oldLocation.Y - AnchorPoint.Y;

            if (denominator == 0)
                resizeY = 1;
            else
                resizeY = numerator / denominator;

            if (numerator == 0)
                resizeY = 1;

            // A horizontal factor of 1 keeps the width; the shared routine still handles rotation
            // and anchor placement.
            var shapeBounds = CalculateResizeShapeBounds(1, resizeY, AnchorPoint);

            // Only the Y of Location moves, so the next step is measured from the new Y.
            Location = new Point(Location.X, point.Y);

            return shapeBounds;
        }
	}
}

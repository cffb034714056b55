/*
 * A corner resize handle that keeps the dragged corner from crossing its opposite anchor and turns
 * each drag step into a uniform scale of the shape about that anchor.
 */
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;

namespace PE.LabelEditor.Mobile.Handles
{
	public class CornerHandle : HandleBase
	{
		public CornerHandle(ShapeBase shape, HandleType handleType, Color handleColor, Color secondaryHandleColor, double zoom)
			: base(shape, handleType, handleColor, secondaryHandleColor, zoom)
		{
		}

		public override Point Constrain(Point point)
		{
			var toBeConstrained = point;

			// Each axis is checked on its own; a coordinate that crosses the anchor is pulled back
			// to one dot from the anchor, on the side of the old value.
			if (DoesValueCrossAnchor(point.X, Location.X, AnchorPoint.X))
				toBeConstrained.X = CalcValueNearAnchor(Location.X, AnchorPoint.X);

			if (DoesValueCrossAnchor(point.Y, Location.Y, AnchorPoint.Y))
				toBeConstrained.Y = CalcValueNearAnchor(Location.Y, AnchorPoint.Y);

			return toBeConstrained;
		}

		public override Rect CalculateShapeBoundsBasedOnNewHandleLocation(Point point, Size labelSize)
		{
			var oldLocation = Location;

			double resizeX, resizeY;

			// The factor is the new distance from the anchor divided by the old one: anchor X 0,
			// old 100, new 150 gives 1.5. A zero old or new distance counts as 1.
			double numerator = point.X - AnchorPoint.X;
			double denominator = oldLocation.X - AnchorPoint.X;

			if (denominator == 0)
				resizeX = 1;
			else
				resizeX = numerator / denominator;

			if (numerator == 0)
				resizeX = 1;

			numerator = point.Y - AnchorPoint.Y;
			denominator = oldLocation.Y - AnchorPoint.Y;

			if (denominator == 0)
				resizeY = 1;
			else
				resizeY = numerator / denominator;

			if (numerator == 0)
				resizeY = 1;

			// Both factors end up equal. At diagonal rotations, X takes Y's factor when X is
			// exactly 1 or lies outside 0.8 to 1.2; in every other case Y takes X's factor.
			if ((Shape.ShapeRotation == 45 || Shape.ShapeRotation == 135 || Shape.ShapeRotation == 225 || Shape.ShapeRotation == 315) &&
					(!(resizeX != 1 && !(resizeX > 1.2)) || resizeX < 0.8))
			{
				resizeX = resizeY;
			}
			else {
				resizeY = resizeX;
			}

			var shapeBounds = CalculateResizeShapeBounds(resizeX, resizeY, AnchorPoint);

			// Location moves only after the bounds are computed, so the next drag step's factor is
			// measured from this point.
			Location = new Point(point.X, point.Y);

			return shapeBounds;
		}
	}
}

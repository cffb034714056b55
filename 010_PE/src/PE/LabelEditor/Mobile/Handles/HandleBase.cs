/*
 * A draggable resize handle: a transparent ContentView whose only content is an input-transparent
 * BoxView drawn as the visible knob, sized inversely to zoom. The static factory picks a corner,
 * vertical or horizontal subclass from the handle type. Subclasses clamp a drag point against
 * AnchorPoint, derive scale factors from the previous Location, and call the shared bounds
 * routine. That routine scales the shape's bounds about the anchor in the shape's unrotated frame,
 * then shifts them so the anchor keeps its screen position. Location and AnchorPoint must be set,
 * in the same coordinates, before the first drag.
 */
using System;
using System.Numerics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;

namespace PE.LabelEditor.Mobile.Handles
{
	public abstract class HandleBase : ContentView
    {
		private bool _allowResize;

		/// <summary>
		/// Returns null if Content is replaced by anything other than a BoxView, and the members
		/// that use it then throw.
		/// </summary>
		private BoxView BoxViewContent => Content as BoxView;

		public HandleType HandleType { get; set; }

		public Color HandleColor { get; set; }

		public Color SecondaryHandleColor { get; set; }

		/// <summary>
		/// Write-only; forwards the value to the BoxView.
		/// </summary>
		public double CornerRadius { set { BoxViewContent.CornerRadius = value; } }

        /// <summary>
        /// The handle's last position; subclasses use it as the old position in each resize factor
        /// and move it after every step.
        /// </summary>
        public Point Location { get; set; }

		/// <summary>
		/// Allow resize will not allow the user to "grab" the handle, it won't allow user to resize.
		/// </summary>
		public bool AllowResize
		{
			get
			{
				return _allowResize;
			}
			// The setter recolors immediately; later changes to HandleColor or
			// SecondaryHandleColor show only when AllowResize is set again. The constructor writes
			// the field directly, so no color is applied there.
			set
			{
				_allowResize = value;
				if (_allowResize)
					Content.BackgroundColor = HandleColor;
				else
					Content.BackgroundColor = SecondaryHandleColor;
			}
		}

		/// <summary>
		/// The fixed point that resizing is measured from; Constrain keeps drag points off it.
		/// </summary>
		public Point AnchorPoint { get; set; }

		public bool IsLocked { get; set; }

		public ShapeBase Shape { get; set; }

		/// <summary>
		/// The box view's bounds shifted by the handle's position, giving the knob's rectangle in
		/// the handle's parent coordinates.
		/// </summary>
		public Rect VisibleBounds => new Rect(X + BoxViewContent.X, Y + BoxViewContent.Y, BoxViewContent.Width, BoxViewContent.Height);

		/// <summary>
		/// The size in dots of the visible handle (inside the base handle).
		/// </summary>
		public double VisibleHandleSize { get; set; }

		protected HandleBase(ShapeBase shape, HandleType handleType, Color handleColor, Color secondaryHandleColor, double zoom)
		{
			_allowResize = true;
			Shape = shape;
			// Zoom 2 gives a 15-dot handle with a 7.5-dot knob; a zoom of zero would make both
			// sizes infinite.
			WidthRequest = HeightRequest = 30d / zoom;
			VisibleHandleSize = 15d / zoom;
			HandleType = handleType;
			HandleColor = handleColor;
			SecondaryHandleColor = secondaryHandleColor;

			// The knob ignores input, so touches reach the handle itself.
			var boxView = new BoxView
			{
				CornerRadius = VisibleHandleSize *2,
				WidthRequest = VisibleHandleSize,
				HeightRequest = VisibleHandleSize,
				InputTransparent = true
			};

			PositionVisibleHandle(boxView);
			Content = boxView;

			// Only the knob is visible; the larger touch area around it stays transparent.
			BackgroundColor = Colors.Transparent;
		}

        public static HandleBase CreateHandle(HandleType handleType, ShapeBase shape, Color handleColor, Color secondaryHandleColor, double zoom)
		{
			// Corners map to CornerHandle, top and bottom centers to VerticalHandle, left and
			// right centers to HorizontalHandle; None and any other value throw
			// NotSupportedException.
			switch (handleType)
			{
				case HandleType.TopLeft:
				case HandleType.TopRight:
				case HandleType.BottomLeft:
				case HandleType.BottomRight:
					return new CornerHandle(shape, handleType, handleColor, secondaryHandleColor, zoom);
				case HandleType.TopCenter:
					return new VerticalHandle(shape, handleType, handleColor, secondaryHandleColor, zoom);
				case HandleType.BottomCenter:
					return new VerticalHandle(shape, handleType, handleColor, secondaryHandleColor, zoom);
				case HandleType.CenterLeft:
					return new HorizontalHandle(shape, handleType, handleColor, secondaryHandleColor, zoom);
				case HandleType.CenterRight:
					return new HorizontalHandle(shape, handleType, handleColor, secondaryHandleColor, zoom);
				case HandleType.None:
				default:
					throw new NotSupportedException();
			}
		}

        /// <summary>
        /// The base behavior accepts any point unchanged.
        /// </summary>
        public virtual Point Constrain(Point point)
		{
			return point;
		}

        /// <summary>
        /// The base behavior places a rectangle of the given size at the point.
        /// </summary>
        public virtual Rect CalculateShapeBoundsBasedOnNewHandleLocation(Point point, Size size)
		{
			return new Rect(point, size);
		}

        /// <summary>
        /// Gets the center of the <see cref="BoxViewContent"/> in relation to the Parent element
        /// (e.g. not relative to the handle base, but to the Parent.
        /// </summary>
		public Point GetCenterOfVisibleHandle()
		{
			// The visible handle's parent container is laid out based on the anchorpoint - this is unreliable
			// since positions aren't set until it's all safe to calculate them after animations.  Thus we build
			// positions relative to THIS not container. 
			var center = new Point(Content.Bounds.Center.X + Bounds.Left, Content.Bounds.Center.Y + Bounds.Top);
			return center;
		}

        private void PositionVisibleHandle(BoxView boxView)
        {
            // The constructor sets both options before the box becomes Content.
            boxView.VerticalOptions = LayoutOptions.Fill;
            boxView.HorizontalOptions = LayoutOptions.Fill;
        }

        protected virtual bool DoesValueCrossAnchor(double newValue, double oldValue, double anchor)
        {
            // An old value sitting on the anchor logs a warning and counts as crossing, so the
            // caller clamps it.
            if (anchor == oldValue)
            {
                ProxyLogger.Instance.Warn(GetType(), "anchor equals oldValue", "DoesValueCrossAnchor");
                return true;
            }

            if (anchor == newValue) return true;

            // With anchor 50 and old 80, a new value of 40 or 50 crosses; 60 does not.
            if (oldValue < anchor && newValue > anchor) return true;

            if (oldValue > anchor && newValue < anchor) return true;

            return false;
        }

        protected virtual double CalcValueNearAnchor(double oldValue, double anchor)
        {
            if (anchor == oldValue)
            {
                ProxyLogger.Instance.Warn(GetType(), "anchor equals oldValue", "CalcValueNearAnchor");
                return anchor;
            }

            double toBeConstrained;
            // The result sits one dot from the anchor on the old side: anchor 50 with old 80 gives
            // 51, and old 20 gives 49. Equal values log a warning and return the anchor.
            if (anchor < oldValue)
            {
                toBeConstrained = anchor + 1.0;
            }
            else
            {
                toBeConstrained = anchor - 1.0;
            }

            return toBeConstrained;
        }
        protected Rect CalculateResizeShapeBounds(double resizeX, double resizeY, Point anchorPoint)
        {
            // The factors are first mapped from screen axes to the shape's own axes by the nearest
            // quarter turn.
            RotateResizeing(ref resizeX, ref resizeY);

            var topLeft = new Point(Shape.BoundsInScreenDots.X, Shape.BoundsInScreenDots.Y);
            var bottomRight = new Point(Shape.BoundsInScreenDots.X + Shape.BoundsInScreenDots.Width, Shape.BoundsInScreenDots.Y + Shape.BoundsInScreenDots.Height);

            // geometric center of shape
            var middle = CalculateMiddle(topLeft, bottomRight);

            // translate anchorPoint to top left corner of bow bounding box
            var transform = new Matrix();
            // Rotating the anchor back about the shape's center gives its position in the
            // unrotated frame in which the bounds are scaled.
            transform.RotateAt(-Shape.ShapeRotation, middle.X, middle.Y);
            var unrotatedAnchorPoint = transform.Transform(anchorPoint);

            // resize from top left corner
            transform = new Matrix();
            // Translate followed by Scale moves the corners relative to the unrotated anchor and
            // scales them, so the anchor becomes the origin.
            transform.Translate(-unrotatedAnchorPoint.X, -unrotatedAnchorPoint.Y);
            transform.Scale(resizeX, resizeY);
            topLeft = transform.Transform(topLeft);
            bottomRight = transform.Transform(bottomRight);

            // update geometric center of shape after resizing
            var scaledMiddle = CalculateMiddle(topLeft, bottomRight);

            // translate center of shape to rotational center
            transform = new Matrix();
            // Rotating the origin (the anchor in these relative coordinates) about the scaled
            // middle shows where the anchor lands when the resized shape is rotated about its new
            // center.
            transform.RotateAt(Shape.ShapeRotation, scaledMiddle.X, scaledMiddle.Y);
            var rotatedOrigin = transform.Transform(new Point(0, 0));

            var rotatedAnchor = new[] { unrotatedAnchorPoint.X + rotatedOrigin.X, unrotatedAnchorPoint.Y + rotatedOrigin.Y };

            var anchorCoordinates = new[] { anchorPoint.X, anchorPoint.Y };

            var rotatedAnchorVector = new Vector<double>(rotatedAnchor);

            // The translation is the distance from that landed anchor back to the original anchor
            // on screen.
            var translation = new Vector<double>(anchorCoordinates) - rotatedAnchorVector;

            var unrotatedAnchorCoordinates = new[] { unrotatedAnchorPoint.X, unrotatedAnchorPoint.Y };

            var unrotatedAnchorVector = new Vector<double>(unrotatedAnchorCoordinates);

            // Adding the unrotated anchor back returns the scaled corners to absolute coordinates,
            // now scaled about the anchor.
            topLeft.X += unrotatedAnchorVector[0];

            topLeft.Y += unrotatedAnchorVector[1];

            bottomRight.X += unrotatedAnchorVector[0];

            bottomRight.Y += unrotatedAnchorVector[1];

            var movedMiddle = CalculateMiddle(topLeft, bottomRight);

            transform = new Matrix();
            // Rotating about the moved middle, shifting by the translation and rotating back about
            // the shifted middle cancel each other's rotations, so newTopLeft is simply topLeft
            // shifted by the translation.
            transform.RotateAt(Shape.ShapeRotation, movedMiddle.X, movedMiddle.Y);
            transform.Translate(translation[0], translation[1]);

            var translatedMiddle = new Point(movedMiddle.X + translation[0], movedMiddle.Y + translation[1]);

            transform.RotateAt(-Shape.ShapeRotation, translatedMiddle.X, translatedMiddle.Y);

            var newTopLeft = transform.Transform(topLeft);

            // The size comes from the scaled corners and is not affected by the shift.
            var newHeight = bottomRight.Y - topLeft.Y;

            var newWidth = bottomRight.X - topLeft.X;

            return new Rect(newTopLeft.X, newTopLeft.Y, newWidth, newHeight);
        }

        protected void RotateResizeing(ref double resizeX, ref double resizeY)
        {
            // Rotation snaps to the nearest quarter turn: 100 gives 90, 44 gives 0 and 320 gives
            // 0; negative remainders also give 0.
            var rotation = Shape.ShapeRotation % 360;
            if (rotation < 45)
                rotation = 0;
            else if (rotation < 135)
                rotation = 90;
            else if (rotation < 225)
                rotation = 180;
            else if (rotation < 315)
                rotation = 270;
            else
                rotation = 0;

            var radians = System.Math.PI * rotation / 180;

            // At 90 or 270 degrees the factors swap, and at 0 or 180 they stay; Abs removes the
            // signs of cosine and sine, so the factors never come out negative.
            var rotatedResizeX = resizeX * System.Math.Cos(radians) + resizeY * System.Math.Sin(radians);
            var rotatedResizeY = resizeX * System.Math.Sin(radians) + resizeY * System.Math.Cos(radians);

            resizeX = System.Math.Abs(rotatedResizeX);
            resizeY = System.Math.Abs(rotatedResizeY);
        }

        protected Point CalculateMiddle(Point point1, Point point2)
        {
            // The midpoint of the box spanned by two points, whatever their order.
            return new Point(System.Math.Min(point1.X, point2.X) + (System.Math.Abs(point1.X - point2.X) / 2), System.Math.Min(point1.Y, point2.Y) + (System.Math.Abs(point1.Y - point2.Y) / 2));
        }
    }
}

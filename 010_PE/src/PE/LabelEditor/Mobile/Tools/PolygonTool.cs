/*
 * Creates an unfilled octagon fitted to a dragged box. Eight vertices are placed on the ellipse
 * inscribed in the box, scaled to the box, and wrapped in a poly-polyline entity.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using CymeNia.Common.ExtensionMethods;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class PolygonTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine polyline = new PolyLine();

			// A start angle of π/8 with a step of π/4 puts vertices at 22.5°, 67.5° and so on, so
			// the octagon's edges lie flat along the box's sides.
			IList<PointF> points = GetPointOnEllipse(boundsInInches, 8, Math.PI / 8, 0).ToList();

			for (int i = 0; i < points.Count; i++)
			{
				polyline.Points.Add(points[i]);
			}

			polyline.Filled = false;

			polyline.ScaleToFit(boundsInInches);

			// As with the star, a box too small gives NaN points; a single point at the box's
			// location is kept then.
			if (polyline.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)))
			{
				polyline = new PolyLine();
				polyline.Points.Add(boundsInInches.Location);
			}

			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
														label.EditorSurfaceProperties.ActiveRegion,
														label.EditorSurfaceProperties.GetDefaultProperties(),
														boundsInInches,
														polyline);
			entity.ShapeTypeId = new Guid("8AEEC083-B35F-4C2C-8045-579CAD1D234E");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}

		/// <summary>
		/// Yields one point per side on the ellipse inscribed in bounds, stepping 2π/sides from
		/// startAngle. angleOffset shifts every vertex by that fraction of a step.
		/// </summary>
		private static IEnumerable<PointF> GetPointOnEllipse(RectangleF bounds, int sides, double startAngle, double angleOffset)
		{
			bool isHorizontalOriented = bounds.Width > bounds.Height;
			double semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2;
			double semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2;

			double angleStep = 360.0 / sides * Math.PI / 180; // in radians

			PointF startPoint = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);

			for (int i = 0; i < sides; i++)
			{
				double currentAngle = (i + angleOffset) * angleStep + startAngle;

				double radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);

				yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
			}
		}


		private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
		{
			// Polar radius of an origin-centred ellipse with its major axis on the angle-zero
			// line. For a=2, b=1 it gives 2 at angle 0 and 1 at π/2. If both axes are zero the
			// result is 0/0, which is NaN.
			return semiMajorAxis * semiMinorAxis /
						Math.Sqrt(
								Math.Pow(semiMinorAxis * Math.Cos(angle), 2) +
								Math.Pow(semiMajorAxis * Math.Sin(angle), 2)
						);

		}

		private static PointF GetPoint(double currentAngle, double radius, PointF startPoint, bool isHorizontalOriented)
		{
			double newX = radius * Math.Cos(currentAngle);
			double newY = radius * Math.Sin(currentAngle);
			PointF newPoint = startPoint;
			// Angles are worked out with the major axis on x. For taller or square boxes, x and y
			// swap so the major axis runs vertically.
			if (isHorizontalOriented)
				newPoint = newPoint.Offset(newX, newY);
			else
				newPoint = newPoint.Offset(newY, newX);

			return newPoint;
		}
	}
}

/*
 * Builds star outlines for the star and seal tools. StarHelper places raysCount outer points on
 * the ellipse inscribed in the bounds, and as many inner points on a smaller concentric ellipse
 * rotated half a step. It then interleaves them into one polyline scaled to the bounds. StarTool
 * squares the dragged box and asks for a five-ray star.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Tools
{
	internal static class StarHelper
	{
		public static PolyLine GetStarLine(RectangleF bounds, int raysCount, double raysLengthRatio, double startAngle)
		{
			PolyLine polyline = new PolyLine();
			// Outer points use offset 0 and inner points offset 0.5, so each inner point falls
			// halfway between two rays.
			IList<PointF> outerRays = GetPointOnEllipse(bounds, raysCount, startAngle, 0).ToList();

			// The inner box shrinks by raysLengthRatio of the size and stays centred. Ratio .63 on
			// a 1-inch square gives an offset of 0.315 on each side and a 0.37-inch inner box.
			double offsetX = (bounds.Width / 2) * raysLengthRatio;
			double offsetY = (bounds.Height / 2) * raysLengthRatio;

			RectangleF innerBounds = new RectangleF(
						(float)(bounds.X + offsetX),
						(float)(bounds.Y + offsetY),
						(float)(bounds.Width * (1 - raysLengthRatio)),
						(float)(bounds.Height * (1 - raysLengthRatio)));

			IList<PointF> innerRays = GetPointOnEllipse(innerBounds, raysCount, startAngle, 0.5).ToList();
			// Alternating outer then inner points gives 2 × raysCount points. Both lists have
			// equal length because both use raysCount.
			for (int i = 0; i < outerRays.Count; i++)
			{
				polyline.Points.Add(outerRays[i]);
				polyline.Points.Add(innerRays[i]);
			}

			polyline.Filled = false;
			polyline.ScaleToFit(bounds);

			// Very small bounds can produce NaN points; in that case a single-point PolyLine at the bounds location is returned.
			if (polyline.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)))
			{
				polyline = new PolyLine();
				polyline.Points.Add(bounds.Location);
				return polyline;
			}

			return polyline;
		}

		/// <summary>
		/// Get points of ellipse scaled as regular shape that uses this ellipse for its scale. 
		/// </summary>
		private static IEnumerable<PointF> GetPointOnEllipse(RectangleF bounds, int raysCount, double startAngle, double angleOffset)
		{
			bool isHorizontalOriented = bounds.Width > bounds.Height;
			double semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2;
			double semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2;

			// Five rays give a step of 72°.
			double angleStep = 360.0 / raysCount * Math.PI / 180; // in radians

			PointF startPoint = new PointF((float)(bounds.X + bounds.Width / 2), (float)(bounds.Y + bounds.Height / 2));

			for (int i = 0; i < raysCount; i++)
			{
				double currentAngle = (i + angleOffset) * angleStep + startAngle;

				double radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);

				yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
			}
		}

		private static PointF GetPoint(double currentAngle, double radius, PointF startPoint, bool isHorizontalOriented)
		{
			double newX = radius * Math.Cos(currentAngle);
			double newY = radius * Math.Sin(currentAngle);
			PointF newPoint = startPoint;
			// A square bounds counts as not horizontal, so the swap applies. Start angle π then
			// gives Offset(0, −r), putting the first outer ray on the vertical line through the
			// centre.
			if (isHorizontalOriented)
				newPoint = newPoint.Offset(newX, newY);
			else
				newPoint = newPoint.Offset(newY, newX);

			return newPoint;
		}

		private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
		{
			// With equal axes, as for a square, this returns the semi-axis itself at every angle,
			// so the points lie on a circle.
			return semiMajorAxis * semiMinorAxis /
						Math.Sqrt(
								Math.Pow(semiMinorAxis * Math.Cos(angle), 2) +
								Math.Pow(semiMajorAxis * Math.Sin(angle), 2)
						);
		}
	}

	public class StarTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			double maxSize = Math.Min(boundsInInches.Width, boundsInInches.Height);
			// The bounds are reassigned to the square so the entity and the star share it. Ratio
			// .63 gives longer rays than the seal's .33.
			boundsInInches = new RectangleF(boundsInInches.X, boundsInInches.Y, (float)maxSize, (float)maxSize); //to be square
			PolyLine polyline = StarHelper.GetStarLine(new RectangleF(boundsInInches.Location, new SizeF((float)maxSize, (float)maxSize)), 5, .63, Math.PI);
			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
								label.EditorSurfaceProperties.ActiveRegion,
								label.EditorSurfaceProperties.GetDefaultProperties(),
								boundsInInches,
								polyline);
			entity.ShapeTypeId = new Guid("91A6BE04-8A46-4D05-8F0B-D96724889881");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

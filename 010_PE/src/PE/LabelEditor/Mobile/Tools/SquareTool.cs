/*
 * Creates an unfilled, closed square outline whose side is the smaller of the box's width and
 * height, anchored at the box's top-left corner.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class SquareTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine polyline = new PolyLine();
			double side;
			// For box (0,0,3,2) the side is 2, giving corners (0,0), (2,0), (2,2), (0,2)
			// clockwise. Closed joins the last corner back to the first.
			if (boundsInInches.Height < boundsInInches.Width)
				side = boundsInInches.Height;
			else
				side = boundsInInches.Width;

			polyline.Points.Add(new PointF((float)boundsInInches.Left, (float)boundsInInches.Top));
			polyline.Points.Add(new PointF((float)(boundsInInches.Left + side), (float)boundsInInches.Top));
			polyline.Points.Add(new PointF((float)(boundsInInches.Left + side), (float)(boundsInInches.Top + side)));
			polyline.Points.Add(new PointF((float)boundsInInches.Left, (float)(boundsInInches.Top + side)));
			polyline.Filled = false;
			polyline.Closed = true;
			polyline.Thickness = .01;
			// The bounds are narrowed to the square so the entity matches the outline rather than
			// the dragged box.
			boundsInInches = new RectangleF(boundsInInches.X, boundsInInches.Y, (float)side, (float)side);
			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
									label.EditorSurfaceProperties.ActiveRegion,
									label.EditorSurfaceProperties.GetDefaultProperties(),
									boundsInInches,
									polyline);
			entity.ShapeTypeId = new Guid("C01BD149-5545-42E4-B1BA-F1D6A3F9286B");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

/*
 * Turns a dragged box into a closed, unfilled diamond outline. Its corners sit at the midpoints of
 * the box's edges, and it is wrapped in a poly-polyline entity with the active region's defaults.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class DiamondTool : ToolBase
	{

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine polyline = new PolyLine();
			// Points run top, right, bottom, left and back to top. For box (0,0,2,1) they are
			// (1,0), (2,0.5), (1,1), (0,0.5), (1,0).
			polyline.Points.Add(new PointF(boundsInInches.Left + boundsInInches.Width / 2, boundsInInches.Top));
			polyline.Points.Add(new PointF(boundsInInches.Right, boundsInInches.Top + boundsInInches.Height / 2));
			polyline.Points.Add(new PointF(boundsInInches.Left + boundsInInches.Width / 2, boundsInInches.Bottom));
			polyline.Points.Add(new PointF(boundsInInches.Left, boundsInInches.Top + boundsInInches.Height / 2));
			polyline.Points.Add(new PointF(boundsInInches.Left + boundsInInches.Width / 2, boundsInInches.Top));

			polyline.Filled = false;
			polyline.Closed = true;
			polyline.Thickness = .01;

			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
									label.EditorSurfaceProperties.ActiveRegion,
									label.EditorSurfaceProperties.GetDefaultProperties(),
									boundsInInches,
									polyline);
			// The fixed type id set here is also the id GetShape receives to pick the shape.
			entity.ShapeTypeId = new Guid("278185D4-8DD1-4630-A917-D7E67B726543");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

/*
 * Creates a straight horizontal or vertical line through the middle of a dragged box, chosen by
 * TypeOfLine. It is an open two-point polyline inside a poly-polyline entity.
 */
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using System.Drawing;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;



namespace PE.LabelEditor.Mobile.Tools
{
	internal class LineTool :ToolBase
	{
		public LineType TypeOfLine
		{
			get; set;
		}

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine polyline = new PolyLine() { Closed = false };
			// A horizontal line runs left to right at mid-height: box (1,1,2,0.4) gives (1,1.2)
			// and (3,1.2). A vertical line runs top to bottom at mid-width. Any other TypeOfLine
			// leaves the polyline with no points.
			if (TypeOfLine == LineType.Horizontal)
			{
				PointF point = new PointF(boundsInInches.Left, boundsInInches.Top + boundsInInches.Height / 2);
				polyline.Points.Add(point);
				point = new PointF(boundsInInches.Right, boundsInInches.Top + boundsInInches.Height / 2);
				polyline.Points.Add(point);
			}
			if (TypeOfLine == LineType.Vertical)
			{
				PointF point = new PointF(boundsInInches.Left + boundsInInches.Width / 2, boundsInInches.Top);
				polyline.Points.Add(point);
				point = new PointF(boundsInInches.Left + boundsInInches.Width / 2, boundsInInches.Bottom);
				polyline.Points.Add(point);
			}

			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
									label.EditorSurfaceProperties.ActiveRegion,
									label.EditorSurfaceProperties.GetDefaultProperties(),
									boundsInInches,
									polyline);
			// The same id is given to the entity and to GetShape.
			entity.ShapeTypeId = new Guid("494F4483-C461-42DB-8E0E-29FAEB8DF3E9");

			return ShapeFactory.GetShape(new Guid("494F4483-C461-42DB-8E0E-29FAEB8DF3E9"), entity, label.LabelNumber);
		}
	}
}

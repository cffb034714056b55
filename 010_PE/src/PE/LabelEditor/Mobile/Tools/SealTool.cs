/*
 * Creates a seal shape: a 16-ray star with short rays, placed in the largest square that fits the
 * dragged box at its top-left corner.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class SealTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			double maxSize = Math.Min(boundsInInches.Width, boundsInInches.Height);
			RectangleF smallestSingleBound = new RectangleF(boundsInInches.X, boundsInInches.Y, (float)maxSize, (float)maxSize);
			// Ratio .33 shrinks the inner ellipse to 67% of the square. For a 1-inch square, inner
			// points lie 0.335 in from the centre against 0.5 for outer ones. The entity gets the
			// same square.
			PolyLine polyline = StarHelper.GetStarLine(new RectangleF(boundsInInches.Location, new SizeF((float)maxSize, (float)maxSize)), 16, .33, Math.PI);

			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
								label.EditorSurfaceProperties.ActiveRegion,
								label.EditorSurfaceProperties.GetDefaultProperties(),
								smallestSingleBound,
								polyline);
			entity.ShapeTypeId = new Guid("7876E665-BDC8-402B-956E-E7C2B93F08B7");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

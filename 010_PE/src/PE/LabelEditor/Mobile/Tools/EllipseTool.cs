/*
 * Turns a dragged box into an ellipse outline. PolyLineHelper builds the curve from the box, the
 * entity gets the active region's defaults and a fixed shape type id, and ShapeFactory wraps it
 * for the current label.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class EllipseTool : ToolBase
	{

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine ell = PolyLineHelper.MakeEllipse(boundsInInches);

			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
							label.EditorSurfaceProperties.ActiveRegion,
							label.EditorSurfaceProperties.GetDefaultProperties(),
							boundsInInches,
							ell);
			entity.ShapeTypeId = new Guid("B189B123-0199-4ECA-9824-A3EB05D939B4");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

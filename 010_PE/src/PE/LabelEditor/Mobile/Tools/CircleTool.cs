/*
 * Creates a circle shape from a drawn rectangle. PolyLineHelper draws the circle from the full
 * rectangle, while the entity bounds are squared to the smaller side with the top-left corner
 * kept, so 2×1 becomes 1×1. The entity is then tagged with the circle shape-type GUID and wrapped
 * by ShapeFactory.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using CymeNia.UDF;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class CircleTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine circle = PolyLineHelper.MakeCircle(boundsInInches);

			var diameter = Math.Min(boundsInInches.Width, boundsInInches.Height);
            boundsInInches = new RectangleF(boundsInInches.X, boundsInInches.Y, (float)diameter, (float)diameter);

            var entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(label.EditorSurfaceProperties.ActiveRegion, label.EditorSurfaceProperties.GetDefaultProperties(), boundsInInches, circle);
			entity.ShapeTypeId = new Guid("42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6");

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);

		}
    }

}

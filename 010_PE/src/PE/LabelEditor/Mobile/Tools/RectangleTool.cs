/*
 * Creates a rectangle object covering the dragged box exactly. It keeps the shape type id the
 * creation helper assigns and passes it straight to ShapeFactory.
 */
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using System.Drawing;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class RectangleTool : ToolBase
	{

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			RectangleEntity entity = UdfObjectCreationHelper.CreateRectangleEntity(
																		label.EditorSurfaceProperties.ActiveRegion,
																		label.EditorSurfaceProperties.GetDefaultProperties(),
																		boundsInInches);

			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

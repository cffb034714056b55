/*
 * Creates an image object at the dragged box. Here the base method's text argument carries the
 * image file path, and the tool itself passes no default properties.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class ImageTool : ToolBase
	{

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string? imageFilePath = null)
		{
			ImageEntity entity = MakeCoreEntities.CreateImage(
													label.EditorSurfaceProperties.ActiveRegion,
													boundsInInches,
													imageFilePath,
													false);
			IShape shape = ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
			return shape;
		}
	}
}

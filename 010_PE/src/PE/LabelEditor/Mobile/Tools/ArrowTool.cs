/*
 * Creates an arrow shape. An unrotated arrow outline for the drawn rectangle becomes a closed,
 * unfilled, rounded thin polyline entity in the label's active region, using the surface defaults.
 * The entity is tagged with the arrow shape-type GUID so that ShapeFactory returns the matching
 * shape.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class ArrowTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine arrowLine = ArrowHelper.GetArrowLine(boundsInInches, 0);
			arrowLine.Filled = false;
			arrowLine.Closed = true;
			arrowLine.IsLineRounded = true;
			arrowLine.Thickness = 0.01;

			var lineEntity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(label.EditorSurfaceProperties.ActiveRegion, label.EditorSurfaceProperties.GetDefaultProperties(), boundsInInches, arrowLine);
			lineEntity.ShapeTypeId = new Guid("1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC");

			return ShapeFactory.GetShape(lineEntity.ShapeTypeId, lineEntity, label.LabelNumber);
		}
	}
}

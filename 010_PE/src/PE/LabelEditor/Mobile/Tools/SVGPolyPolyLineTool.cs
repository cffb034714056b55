/*
 * Creates objects from SVG content. The base drag method throws NotSupportedException, so callers
 * must use CreateSvgShapeFromRect with a file path or stream and a monochrome flag.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class SVGPolyPolyLineTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string? defaultText = null)
		{
			throw new NotSupportedException();
		}
		public IShape CreateSvgShapeFromRect(Label label, RectangleF boundsInInches, string? filePath, bool monochrome, Stream? fileStream = null)
		{
			GroupEntity entity = UdfObjectCreationHelper.CreateSVGGroupEntity(
													label.EditorSurfaceProperties.ActiveRegion, 
													boundsInInches,
													filePath,
													monochrome, 
													fileStream, 
													true);
			entity.ShapeTypeId = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
			// Defaults are applied after the group entity exists, rather than passed into creation
			// as the polyline tools do.
			var defaultProperties = label.EditorSurfaceProperties.GetDefaultProperties();
			defaultProperties.Apply(entity);
			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
		/// <summary>
		/// Helper method for mobile apps controls, when other options are needed.
		/// </summary>
		public IShape CreateSVGForControl(RectangleF boundsInInches, string? filePath, bool monochrome, Stream? fileStream = null)
		{
			// For controls outside a label: there is no region, no default properties, no shape
			// type id set on the entity, and the label number is 0.
			GroupEntity entity = UdfObjectCreationHelper.CreateSVGGroupEntity(
													null,
													boundsInInches,
													filePath,
													monochrome,
													fileStream,
													true);
			return ShapeFactory.GetShape("006A4243-C44E-47D3-86E4-690ADD99A87E", entity, 0);
		}
	}
}

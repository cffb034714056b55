/*
 * Creates a rounded-rectangle outline filling the dragged box. PolyLineHelper builds it, and it is
 * wrapped in a poly-polyline entity with the active region's defaults.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class RoundedRectangleTool : ToolBase
	{
		/// <summary>
		/// One corner radius is used for every box, passed alongside the inch bounds; it does not
		/// scale with box size.
		/// </summary>
		private  const double _defaultCornerRadius = 0.1;

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			PolyLine rr = PolyLineHelper.MakeRoundedRectangle(boundsInInches, _defaultCornerRadius);
			
			PolyPolyLineEntity entity = UdfObjectCreationHelper.CreatePolyPolyLineEntity(
						 label.EditorSurfaceProperties.ActiveRegion,
						 label.EditorSurfaceProperties.GetDefaultProperties(),
						 boundsInInches,
						 rr);
			entity.ShapeTypeId = new Guid("319EB7FC-6DF1-4B24-867E-E1A7C7209921");
			return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
		}
	}
}

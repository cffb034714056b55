/*
 * Creates a triangle shape that fills the given bounds. It builds a closed, unfilled three-point
 * polyline and wraps it in a polyline entity in the label's active region with the editor's
 * default properties. It then tags the entity with the triangle shape type ID and asks
 * ShapeFactory for the matching shape.
 */
using System;
using System.Drawing;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using PE.Renderers;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
    public class TriangleTool : ToolBase
    {
        public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
        {
            var poly = new PolyLine();

            // Points run apex at top centre, then bottom right, then bottom left: bounds at (0, 0)
            // sized 2 x 1 give (1, 0), (2, 1) and (0, 1).
            poly.Points.Add(new System.Drawing.PointF((float)(boundsInInches.Left + (boundsInInches.Width / 2.0)), (float)boundsInInches.Top));
            poly.Points.Add(new System.Drawing.PointF((float)(boundsInInches.Left + boundsInInches.Width), (float)(boundsInInches.Top + boundsInInches.Height)));
            poly.Points.Add(new System.Drawing.PointF((float)(boundsInInches.Left), (float)(boundsInInches.Top + boundsInInches.Height)));

            poly.Filled = false;
            poly.Closed = true;

            poly.Thickness = 0.01;

            var udf = UdfObjectCreationHelper.CreatePolyPolyLineEntity(label.EditorSurfaceProperties.ActiveRegion, label.EditorSurfaceProperties.GetDefaultProperties(), boundsInInches, poly);
            // Set before ShapeFactory is called, because the factory is handed this ID to pick the
            // shape; it matches ToolFactory's triangle entry.
            udf.ShapeTypeId = new Guid("62A6B413-AABA-4BEB-AEDB-157C2D4FC92C");
            return ShapeFactory.GetShape(udf.ShapeTypeId, udf, label.LabelNumber);
        }
    }
}

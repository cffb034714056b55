/*
 * Creates a barcode shape from a rectangle drawn on a label. A barcode entity is made in the
 * active region with the surface defaults. Any density, human-readable position or X/Y ratio that
 * its barcode type declares takes that type's default value, and optional text becomes the
 * barcode's value. The entity's renderer then measures it in dots, and those bounds, converted to
 * inches, replace the drawn rectangle before ShapeFactory wraps the entity.
 */
using System.Drawing;
using PE.BarcodeLibrary;
using PE.Renderers;
using CymeNia.UDF;
using CymeNia.Common.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public class BarcodeTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			BarcodeEntity barcode = UdfObjectCreationHelper.CreateBarcodeEntity(
				label.EditorSurfaceProperties.ActiveRegion,
				label.EditorSurfaceProperties.GetDefaultProperties(), boundsInInches);

			BarcodeTypeInfo barcodeInfo = BarcodeTypeInfo.GetInfo(barcode.BarcodeType);
			if (barcodeInfo.DensityProperty != null)
			{
                barcode.Density = (double)barcodeInfo.DensityProperty?.DefaultValue;
			}

			if (barcodeInfo.HRLocationProperty != null)
			{
				barcode.HumanReadableLocation = (PositionPoint) barcodeInfo.HRLocationProperty.DefaultValue;
			}

			if (defaultText != null)
			{
				barcode.Value = defaultText;
			}

			if (barcodeInfo.XYRatioProperty != null)
			{
				barcode.XYRatio = Convert.ToDouble(barcodeInfo.XYRatioProperty?.DefaultValue);
			}

            // When the surface defaults name DataMatrix, the new entity's bearer-box setting is
            // copied back into those defaults.
            if (label.EditorSurfaceProperties.GetDefaultProperties().BarcodeProperties.BarcodeType == BarcodeType.DataMatrix)
            {
                label.EditorSurfaceProperties.GetDefaultProperties().BarcodeProperties.IsBearerBox = barcode.IsBearerBox;
            }

			IRenderer renderer = RendererFactory.GetRenderer(barcode.ShapeTypeId);

			RectangleF dotsBounds = renderer.CalculateBounds(barcode);
			RectangleF b = dotsBounds.DotsToInches();
            barcode.SetBounds(b);

            return ShapeFactory.GetShape(barcode.ShapeTypeId, barcode, label.LabelNumber);
		}
	}
}

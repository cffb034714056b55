/*
 * Adapts barcode entities to the ICommonBarcodeRenderer held in CommonBarcodeRenderer, which must
 * be assigned before use. Render works out a drawing location, colour and opacity, then hands the
 * drawing to that renderer. Measure, CalculateBounds and IsDataValid call it for size and
 * validity, and turn its sizes into pixels by multiplying by 96. The overloads that take variable
 * data put that string into the barcode's Value, call the common renderer, then restore the
 * previous value. Errors while rendering are logged, not thrown.
 */
using System;
using static CymeNia.Common.DI;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using CymeNia.Logging;
using SharedCommonUtilities;

namespace PE.Renderers
{
    public class BarcodeRenderer : IRenderer
    {
        public ICommonBarcodeRenderer CommonBarcodeRenderer { get; set; }

        /// <summary>
        /// Runs the full render with a fresh RenderOverride as the overrides; the inner Render
        /// already logs its own errors.
        /// </summary>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            RenderOverride over = new RenderOverride();
            try
            {
                Render(drawingContext, labelObject, drawMode, over);
            }
            catch(Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error rendering barcode.");
            }
        }

        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            try
            {
                // These checks throw into the catch below, so a missing context, a missing common
                // renderer or a non-barcode entity only produces a log entry and nothing is drawn.
                if (drawingContext == null) throw new ArgumentNullException("drawingContext", "DrawingContext cannot be null.");
                BarcodeEntity barcodeObject = labelObject as BarcodeEntity;
                if (CommonBarcodeRenderer==null)
                {
                    throw new Exception("You must provide a ICommonRenderer.");
                }
                if (barcodeObject == null)
                {
                    throw new ArgumentNullException("barcodeObject", "barcodeObject cannot be null.");
                }

                // Entities hidden on screen are skipped in design mode only; print and preview
                // still draw them.
                if(barcodeObject.CanShowOnScreen==false && drawMode == DrawMode.Design) return;

                System.Drawing.PointF location;
                // Print places the barcode at its label position plus the global print offset,
                // converted to pixels at 96 per unit. For example, X 1.0 with an offset of 0.25
                // gives 120 px.
                if(drawMode == DrawMode.Print)
                {
                    location = new System.Drawing.PointF(
                        (float)((labelObject.Position.X + RenderOverride.PrintOffsetX) * 96d),
                        (float)((labelObject.Position.Y + RenderOverride.PrintOffsetY) * 96d)
                    );
                }
                else
                {
                    location = new System.Drawing.PointF(0,0);
                    // Other modes centre the barcode in the rasterized context. The context size
                    // divided by its scale gives unscaled pixels, multiplied back by the display
                    // scale on iOS. For example, a 400×200 context at scale 2 is 200×100, so a
                    // 1×0.5 object (96×48 px) lands at (52, 26).
                    RasterizedDrawingContext rCtx=drawingContext as RasterizedDrawingContext;
                    double width = rCtx.Width / rCtx.ScaleX;
                    double height = rCtx.Height / rCtx.ScaleY;
                    double widthObject = labelObject.Width * 96D; // unscaled Width
                    double heightObject = labelObject.Height * 96D; // unscaled Height
                    if (Container.GetInstance<IDevice>().IsiOS())
                    {
                        height *= Container.GetInstance<IDevice>().Display.Scale;
                        width *= Container.GetInstance<IDevice>().Display.Scale;
                    }
                    // Render in center
                    location = new System.Drawing.PointF((float)(width / 2d - widthObject / 2f), (float)(height / 2d - heightObject / 2f));
                }
                // The offset is applied after either placement, so it shifts print and on-screen
                // output alike.
                if (renderOverrides.PositionOffset.HasValue)
                {
                    location = location.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
                }

                System.Drawing.Color foreColor = labelObject.ForeColor;
                if (renderOverrides.OverrideForeColor.HasValue)
                {
                    foreColor = renderOverrides.OverrideForeColor.Value;
                }
                // Half opacity greys out, in design and preview only, entities that will not print
                // and template entities when GrayTemplateObjects is set; print output is always
                // drawn at full opacity.
                Double opacity = 1d;
                if((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && (labelObject.CanPrint==false || (labelObject.IsTemplate==true && renderOverrides.GrayTemplateObjects==true)))
                    opacity = .5d;

                CommonBarcodeRenderer.Render(barcodeObject, drawingContext, location, foreColor,opacity, drawMode, renderOverrides);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error rendering barcode.");
            }
        }

        /// <summary>
        /// Measures as if the value were variableData; a null or non-string value is measured as an
        /// empty string, and Value is restored before the size is scaled to pixels.
        /// </summary>
        public System.Drawing.SizeF Measure(EntityBase labelObject, object variableData)
        {
            BarcodeEntity barcodeObject = labelObject as BarcodeEntity;
            if (barcodeObject == null)
            {
                throw new ArgumentNullException("barcodeObject", "barcodeObject cannot be null.");
            }

            String height = variableData as string;
            if (height == null)
                height = string.Empty;

            string backup = barcodeObject.Value;
            barcodeObject.Value = height;
            System.Drawing.SizeF size = CommonBarcodeRenderer.CalculateBounds(labelObject).Size;
            barcodeObject.Value=backup;
            return new System.Drawing.SizeF((float)(size.Width * 96D), (float)(size.Height * 96D));
        }

        /// <summary>
        /// Uses the entity's current value; unlike the overload above, it does not check the entity
        /// type first.
        /// </summary>
        public System.Drawing.SizeF Measure(EntityBase labelObject)
        {
            System.Drawing.SizeF size = CommonBarcodeRenderer.CalculateBounds(labelObject).Size;
            return new System.Drawing.SizeF( (float)(size.Width * 96D), (float)(size.Height * 96D));
        }
		
        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject)
        {
            return CalculateBounds(labelObject, true);
        }
		
        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject, Boolean includeRotation)
        {
            BarcodeEntity barcodeObject = labelObject as BarcodeEntity;
            if (barcodeObject == null)
            {
                throw new ArgumentNullException("barcodeObject", "barcodeObject cannot be null.");
            }
            return CalculateBounds(barcodeObject, barcodeObject.Value, includeRotation);
        }

        /// <summary>
        /// Only the size comes from the common renderer; it is placed at the entity's own position,
        /// both converted to pixels. For example, position (1, 2) with size 2×1 gives (96, 192,
        /// 192, 96).
        /// </summary>
        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject, object variableData, Boolean includeRotation)
        {
            BarcodeEntity barcodeObject = labelObject as BarcodeEntity;
            if (barcodeObject == null)
            {
                throw new ArgumentNullException("barcodeObject", "barcodeObject cannot be null.");
            }
            String height = variableData as string;
            if (height == null)
                height = string.Empty;
            string backup = barcodeObject.Value;
            barcodeObject.Value = height;
            System.Drawing.RectangleF bounds = CommonBarcodeRenderer.CalculateBounds(labelObject);
            System.Drawing.RectangleF sizeBounds = RectangleExtensions.CreateFromSize(bounds.Size);
            barcodeObject.Value = backup;
            System.Drawing.PointF location = new System.Drawing.PointF((barcodeObject.Position.X * 96f), (barcodeObject.Position.Y * 96f));
            System.Drawing.SizeF size = new System.Drawing.SizeF((sizeBounds.Width*96f), (sizeBounds.Height*96f));
            System.Drawing.RectangleF newBounds = new System.Drawing.RectangleF(location, size);
            // The rectangle is rotated about its centre, or about its top-left corner when
            // RotationAnchor is TopLeft, and the bounds of the rotated shape are returned.
            if (includeRotation)
            {
                System.Drawing.PointF offset = newBounds.GetCenter();

                if (labelObject.RotationAnchor == PositionPoint.TopLeft)
                    offset = newBounds.Location;

                RotateTransform rt = new RotateTransform(labelObject.Rotation, offset.X, offset.Y);
                newBounds = rt.TransformBounds(newBounds);
            }
            return newBounds;
        }
		
        public Boolean IsDataValid(EntityBase labelObject)
        {
            return CommonBarcodeRenderer.IsBarcodeValid(labelObject).ValidBarcode;
        }

        /// <summary>
        /// Validates variableData in place of the current value, and a non-string variableData is
        /// validated as null. Entities that are not barcodes are validated as they are, without any
        /// swap.
        /// </summary>
        public Boolean IsDataValid(EntityBase labelObject, object variableData)
        {
            String backup = string.Empty;
            BarcodeEntity barcode = labelObject as BarcodeEntity;
             
            if(barcode!=null)
            {
                backup=barcode.Value;
                barcode.Value = variableData as string;
            }

            Boolean isValid = CommonBarcodeRenderer.IsBarcodeValid(labelObject).ValidBarcode;

            if(barcode!=null)
            {
                barcode.Value=backup;
            }

            return isValid;
        }
    }

    public abstract class Brush
    {
        protected Brush()
        {
        }
    }
}

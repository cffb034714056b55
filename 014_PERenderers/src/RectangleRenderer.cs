/*
 * Draws a rectangle label entity onto a DrawingContext and reports its size and bounds. Render
 * takes colours from the entity unless an IRenderOverrides value replaces them, scales dimensions
 * by 96, and places the rectangle either at its print position or centred in the rasterized
 * context. It then pushes rotation and opacity layers, draws, and pops them in reverse. Measure
 * and CalculateBounds use the standard DPI values instead and always start from the stored
 * Position, whatever the draw mode.
 */
using System;
using System.Drawing;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using SharedCommonUtilities;

namespace PE.Renderers
{

    public class RectangleRenderer : IRenderer
    {
        /// <summary>
        /// Uses a fresh RenderOverride, so its defaults apply: no colour overrides, and a red error
        /// border of width 2.
        /// </summary>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            RenderOverride r = new RenderOverride();
            this.Render(drawingContext, labelObject, drawMode, r);
        }


        /// <summary>
        /// Throws ArgumentNullException for a null context or an entity that is not a
        /// RectangleEntity. Outside Print mode the context must also be a RasterizedDrawingContext,
        /// because its size is read for centring.
        /// </summary>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {

            //check if the graphics object is null
            if (drawingContext == null) throw new System.ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            //check if the label object is null
            if ((labelObject as RectangleEntity) == null)
            {
                throw new System.ArgumentNullException("rectangleObject", "rectangleObject cannot be null.");
            }

            var rectangleObject = labelObject as RectangleEntity;

            // In Design mode an entity that cannot be shown on screen draws nothing at all, not
            // even its cut outline.
            if (!rectangleObject.CanShowOnScreen && drawMode == DrawMode.Design)
                return;

            var penColor = labelObject.ForeColor;
            if (renderOverrides.OverrideForeColor.HasValue)
            {
                penColor = renderOverrides.OverrideForeColor.Value;
            }

            var lineThickness = rectangleObject.LineThickness * RasterizedDrawingContext.StandardDpiX;

            // A null brush means no fill. An unfilled rectangle gets a transparent brush only when
            // DrawTransparentBackground is explicitly true; null or false leaves the brush null.
            SolidColorBrush brush = null;
            if (rectangleObject.IsFilled)
            {
                var fillColor = labelObject.BackColor;
                if (renderOverrides.OverrideBackColor.HasValue)
                {
                    fillColor = renderOverrides.OverrideBackColor.Value;
                }
                brush = new SolidColorBrush(fillColor);
            } else if (renderOverrides.DrawTransparentBackground == true)
            {
                brush = new SolidColorBrush(Color.Transparent);
            }

            var foreBrush = new SolidColorBrush(penColor);
            var pen = new Pen(foreBrush, lineThickness);

            // For example, a 2 by 1 entity becomes 192 by 96.
            var width = rectangleObject.Width * 96.0;
            var height = rectangleObject.Height * 96.0;

            PointF labelPosition;

            if (drawMode == DrawMode.Print)
            {
                // The shared static print offsets are added before scaling; for example,
                // Position.X 1.0 with PrintOffsetX 0.25 gives x = 1.25 * 96 = 120.
                labelPosition = new PointF((float)((rectangleObject.Position.X + RenderOverride.PrintOffsetX) * 96.0), (float)((rectangleObject.Position.Y + RenderOverride.PrintOffsetY) * 96.0));
            }
            else
            {
                // The context size is divided by its scale before centring. For example, Width 400
                // at ScaleX 2 is 200 wide, so a 96-wide rectangle starts at 100 - 48 = 52. On iOS
                // that size is first multiplied by the display scale.
                var rdc = drawingContext as RasterizedDrawingContext;
                var drawingContextWidth = rdc.Width / rdc.ScaleX;
                var drawingContextHeight = rdc.Height / rdc.ScaleY;
                if (CymeNia.Common.DI.Container.GetInstance<IDevice>().IsiOS())
                {
                    drawingContextHeight *= CymeNia.Common.DI.Container.GetInstance<IDevice>().Display.Scale;
                    drawingContextWidth *= CymeNia.Common.DI.Container.GetInstance<IDevice>().Display.Scale;
                }
                labelPosition = new PointF((float)((drawingContextWidth/2) - (width/2)), (float)((drawingContextHeight /2) - (height / 2)));
            }


            var labelSize = new SizeF((float)width, (float)height);

            // The offset is applied after placement, so it shifts the rectangle in both print and
            // centred modes.
            if (renderOverrides.PositionOffset.HasValue)
            {
                labelPosition = labelPosition.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
            }

			// alter bounds rect if no line drawn around
			var bounds = new RectangleF(labelPosition, labelSize);
			// For example, a thickness of 4 moves X and Y in by 2 and reduces Width and Height by
			// 4.
			if (penColor == Color.Transparent)
			{
				bounds.X += (float)(lineThickness / 2);
				bounds.Y += (float)(lineThickness / 2);
				bounds.Width -= (float)lineThickness;
				bounds.Height -= (float)lineThickness;
			}

            // The angle is negated and the turn is about the centre of the final bounds. The
            // matching Pop is the last step of Render, so every draw below, cut outline included,
            // is rotated.
            if (rectangleObject.Rotation != 0)
            {
                var rectangleCenter = bounds.GetCenter();
                drawingContext.PushTransform(new RotateTransform(-rectangleObject.Rotation, rectangleCenter.X, rectangleCenter.Y));
            }

            // Use opacity to gray out static template objects.
            if ((drawMode == DrawMode.Design) &&
                ((!labelObject.CanPrint) || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects == true))))
                drawingContext.PushOpacity(0.5);

            // Use zero opacity to hide decorations (transparent background).
            if (((drawMode == DrawMode.Design) || (drawMode == DrawMode.Preview)) &&
                (!labelObject.CanPrint) && labelObject.CanCut)
                drawingContext.PushOpacity(0.0);

            // The two opacity pushes above and the two pops below test identical conditions in
            // reverse order; changing one condition without its pair unbalances the context's push
            // and pop stack.
            drawingContext.DrawRectangle(brush, pen, bounds);

            // This is drawn inside the opacity layers, and only when both error-border overrides
            // have values.
            if ((drawMode == DrawMode.Design) && labelObject.HasError && renderOverrides.OverrideErrorBorderColor.HasValue && renderOverrides.OverrideErrorBorderWidth.HasValue)
            {
                drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor.Value), renderOverrides.OverrideErrorBorderWidth.Value), bounds);
            }

            // Pop opacity coresponding to hide decorations (transparent background).
            if (((drawMode == DrawMode.Design) || (drawMode == DrawMode.Preview)) &&
                (!labelObject.CanPrint) && labelObject.CanCut)
                drawingContext.Pop();

            // Pop opacity coresponding to grayed out static template objects.
            if ((drawMode == DrawMode.Design) &&
                ((!labelObject.CanPrint) || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects == true))))
                drawingContext.Pop();

            if (((drawMode == DrawMode.Design)|| (drawMode == DrawMode.Preview)) && labelObject.CanCut)
            {
                var outlineColor = System.Drawing.Color.FromArgb(255, 0, 0, 0);
                pen = new Pen(new SolidColorBrush(outlineColor), 1);
                drawingContext.DrawRectangle(null, pen, bounds);
                
                outlineColor = System.Drawing.Color.Yellow;
                pen = new Pen(new SolidColorBrush(outlineColor), 2);
                pen.DashStyle = DashStyles.Dot;
                drawingContext.DrawRectangle(null, pen, bounds);
            }

            if (rectangleObject.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Both Measure overloads ignore variable data and scale Width and Height by the standard
        /// DPI values.
        /// </summary>
        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            return new SizeF((float)(labelObject.Width * RasterizedDrawingContext.StandardDpiX), (float)(labelObject.Height * RasterizedDrawingContext.StandardDpiY));
        }

        public SizeF Measure(EntityBase labelObject)
        {
            return new SizeF((float)(labelObject.Width * RasterizedDrawingContext.StandardDpiX), (float)(labelObject.Height * RasterizedDrawingContext.StandardDpiY));
        }

        public RectangleF CalculateBounds(EntityBase labelObject)
        {
            // Rotation is included by default.
            return CalculateBounds(labelObject, true);
        }

        /// <summary>
        /// Position and size are scaled by the standard DPI. With includeRotation, the corners are
        /// turned by +Rotation about the centre and enclosed; for example, a 96 by 48 box at 90
        /// degrees becomes 48 by 96 around the same centre.
        /// </summary>
        public RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            var rectangleObject = labelObject as RectangleEntity;
            if (rectangleObject == null)
            {
                throw new System.ArgumentNullException("rectangleObject", "rectangleObject cannot be null.");
            }

            var width = rectangleObject.Width * RasterizedDrawingContext.StandardDpiX;
            var height = rectangleObject.Height * RasterizedDrawingContext.StandardDpiY;

            var labelSize = new SizeF((float)width, (float)height);
            var labelPosition = new PointF((float)(rectangleObject.Position.X * RasterizedDrawingContext.StandardDpiX), (float)(rectangleObject.Position.Y * RasterizedDrawingContext.StandardDpiY));

            var bounds = new RectangleF(labelPosition, labelSize);

            if (includeRotation)
            {
                var rectangleCenter = bounds.GetCenter();
                var transform = new RotateTransform(rectangleObject.Rotation, rectangleCenter.X, rectangleCenter.Y);
                bounds = transform.TransformBounds(bounds);
            }

            return bounds;
        }

        public RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            return CalculateBounds(labelObject, includeRotation);
        }

        /// <summary>
        /// Rectangles carry no variable data, so both overloads report it valid.
        /// </summary>
        public bool IsDataValid(EntityBase labelObject)
        {
            return true;
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }
    }
}

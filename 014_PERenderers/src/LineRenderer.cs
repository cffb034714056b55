namespace PE.Renderers
{
    using System;
    using System.Drawing;
    using PE.UDF.Enumerations;
    using CymeNia.UDF;
    using CymeNia.Common;
    using CymeNia.Common.ExtensionMethods;


    /// <summary>
    /// Rendering object for Line objects.
    /// </summary>
    /// <seealso cref="PE.Renderers.IRenderer" />
    public class LineRenderer : IRenderer
    {
        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="labelObject">The label object.</param>
        /// <param name="drawMode">The draw mode.</param>
        /// <exception cref="System.ArgumentNullException">DrawingContext;DrawingContext cannot be null.</exception>
        /// <exception cref="System.ArgumentNullException">lineObject;lineObject cannot be null.</exception>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            // A fresh override carries no values, so the full overload renders with the entity's
            // own color, pen and position.
            var renderOverride = new RenderOverride();
            this.Render(drawingContext, labelObject, drawMode, renderOverride);
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="labelObject">The label object.</param>
        /// <param name="drawMode">The draw mode.</param>
        /// <param name="renderOverrides">The render overrides.</param>
        /// <exception cref="System.ArgumentNullException">DrawingContext;DrawingContext cannot be null.</exception>
        /// <exception cref="System.ArgumentNullException">lineObject;lineObject cannot be null.</exception>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            // The parameter name reported here is "DrawingContext" rather than the parameter's own
            // name, so callers matching on ParamName must use that text.
            if (drawingContext == null)
                throw new ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            // A non-line entity is reported as a null argument too, because the cast yields null
            // for any other entity type.
            var lineObject = labelObject as LineEntity;
            if (lineObject == null)
            {
                throw new ArgumentNullException("lineObject", "lineObject cannot be null.");
            }

            // Entities hidden on screen are skipped only in design mode; preview and print still
            // draw them.
            if (!lineObject.CanShowOnScreen && drawMode == DrawMode.Design)
                return;

            var color = labelObject.ForeColor;
            if (renderOverrides.OverrideForeColor.HasValue)
            {
                color = renderOverrides.OverrideForeColor.Value;
            }

            // Thickness is given in inches and converted to device-independent dots at 96 per
            // inch, so 0.02 in becomes 1.92 dots.
            var thickness = lineObject.LineThickness * RasterizedDrawingContext.StandardDpiX;

            double x1 = 0;
            double y1 = 0;
            double x2 = 0;
            double y2 = 0;

            // The line is drawn relative to Point1, which always sits at the origin here. For
            // Point1 (1, 1) and Point2 (2, 1.5) inches, the end point is (96, 48) dots.
            x2 = (lineObject.Point2.X - lineObject.Point1.X) * RasterizedDrawingContext.StandardDpiX;
            y2 = (lineObject.Point2.Y - lineObject.Point1.Y) * RasterizedDrawingContext.StandardDpiY;

            var point1 = new PointF((float)x1, (float)y1);
            var point2 = new PointF((float)x2, (float)y2);

            if (renderOverrides.PositionOffset.HasValue)
            {
                // Both points get the same offset so the line keeps its length and direction.
                point1 = point1.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
                point2 = point2.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
            }

            var pen = new Pen(new SolidColorBrush(color), thickness);

            // An override pen replaces color and thickness entirely, including the ForeColor
            // override applied above.
            if (renderOverrides.OverridePen != null)
            {
                pen = renderOverrides.OverridePen;
            }

            // The rotation is pushed about the center of the line's bounding box and must be
            // popped at the end of the method; the push and pop conditions must stay identical or
            // the context stack is unbalanced.
            if (labelObject.Rotation != 0)
            {
                // This box is built after the position offset, so the pivot moves with the offset
                // line.
                var rectangle = RectangleExtensions.CreateFromPoints(point1, point2);
                var center = rectangle.GetCenter();
                var rotation = new RotateTransform(labelObject.Rotation, center.X, center.Y);
                drawingContext.PushTransform(rotation);
            }

            if (renderOverrides.DrawTransparentBackground.HasValue && renderOverrides.DrawTransparentBackground.Value == true)
            {
                // Thin lines get an invisible 5-dot stroke underneath, which widens the drawn area
                // beyond the visible line. Lines 5 dots or thicker already cover it.
                if (thickness < 5)
                    drawingContext.DrawLine(new Pen(Brushes.Transparent, 5f), point1, point2);
            }

            // Non-printable items, and template items when greying is requested, are drawn at half
            // opacity in design mode only. The matching Pop below uses the same condition, so the
            // two must change together.
            if (drawMode == DrawMode.Design && (!labelObject.CanPrint || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects ?? false))))
                drawingContext.PushOpacity(0.5f);

            // Items that only cut are fully hidden in design and preview, leaving just the cut
            // outline drawn further down. When both opacity pushes apply, the effective opacity is
            // zero.
            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && !labelObject.CanPrint && labelObject.CanCut)
                drawingContext.PushOpacity(0);

            // The line and the error border are drawn inside the opacity scopes, so greyed or
            // hidden items dim their error border too.
            drawingContext.DrawLine(pen, point1, point2);

            // An error border is drawn only when both its color and width overrides are given. It
            // is drawn over the line along the same path.
            if (drawMode == DrawMode.Design && labelObject.HasError && renderOverrides.OverrideErrorBorderColor.HasValue && renderOverrides.OverrideErrorBorderWidth.HasValue)
            {
                drawingContext.DrawLine(new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor.Value), renderOverrides.OverrideErrorBorderWidth.Value), point1, point2);
            }

            // Pops happen in reverse order of the pushes: the zero-opacity scope first, then the
            // half-opacity scope.
            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && !labelObject.CanPrint && labelObject.CanCut)
                drawingContext.Pop();

            if (drawMode == DrawMode.Design && (!labelObject.CanPrint || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects ?? false))))
                drawingContext.Pop();

            // The cut outline is drawn after the opacity scopes are popped, so it stays fully
            // visible even when the line itself is hidden. A 1-dot black line under a 2-dot yellow
            // dotted line keeps the cut path visible on both light and dark backgrounds.
            if (labelObject.CanCut)
            {
                var colorLine = Color.FromArgb(255, 0, 0, 0);
                pen = new Pen(new SolidColorBrush(colorLine), 1f);
                drawingContext.DrawLine(pen, point1, point2);

                colorLine = Color.Yellow;
                pen = new Pen(new SolidColorBrush(colorLine), 2f);
                pen.DashStyle = DashStyles.Dot;
                drawingContext.DrawLine(pen, point1, point2);
            }

            // This pops the rotation pushed at the start and must use the same test as the push.
            if (labelObject.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Measures the specified label object using specific data.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="variableData">The variable data.</param>
        /// <returns></returns>
        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            // Size comes from the entity's stored width and height in inches, not from the two
            // points, and variable data is ignored.
            return new SizeF((float)(labelObject.Width * RasterizedDrawingContext.StandardDpiX), (float)(labelObject.Height * RasterizedDrawingContext.StandardDpiY));
        }

        /// <summary>
        /// Measures the specified label object using its bound data, if available.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <returns></returns>
        public SizeF Measure(EntityBase labelObject)
        {
            return new SizeF((float)(labelObject.Width * RasterizedDrawingContext.StandardDpiX), (float)(labelObject.Height * RasterizedDrawingContext.StandardDpiY));
        }

        /// <summary>
        /// Calculates the bounds.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <returns></returns>
        public RectangleF CalculateBounds(EntityBase labelObject)
        {
            return this.CalculateBounds(labelObject, true);
        }

        /// <summary>
        /// Calculates the bounds.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="includeRotation">if set to <c>true</c> [include rotation].</param>
        /// <returns></returns>
        public RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            // Any entity that is not a line is reported as a null argument, the same way Render
            // reports it.
            var lineObject = labelObject as LineEntity;
            if (lineObject == null)
            {
                throw new ArgumentNullException("lineObject", "lineObject cannot be null.");
            }

            // Unlike Render, bounds use absolute point positions, so the result sits in label
            // coordinates rather than being relative to Point1.
            var x1 = lineObject.Point1.X * RasterizedDrawingContext.StandardDpiX;
            var y1 = lineObject.Point1.Y * RasterizedDrawingContext.StandardDpiY;
            var x2 = lineObject.Point2.X * RasterizedDrawingContext.StandardDpiX;
            var y2 = lineObject.Point2.Y * RasterizedDrawingContext.StandardDpiY;

            var point1 = new PointF((float)x1, (float)y1);
            var point2 = new PointF((float)x2, (float)y2);

            // If the object needs to be rotated, do that
            if (includeRotation)
            {
                var center = RectangleExtensions.CreateFromPoints(point1, point2).GetCenter();
                var rotation = new RotateTransform(labelObject.Rotation, center.X, center.Y);
                point1 = rotation.Transform(point1);
                point2 = rotation.Transform(point2);
            }

            // The box is built from the two points; a horizontal or vertical line yields zero
            // height or zero width.
            var inclusiveRectangle = RectangleExtensions.CreateFromPoints(point1, point2);
            return inclusiveRectangle;
        }

        /// <summary>
        /// Calculates the bounds.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="variableData">The variable data.</param>
        /// <param name="includeRotation">if set to <c>true</c> [include rotation].</param>
        /// <returns></returns>
        public RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            // Variable data has no effect on a line's bounds.
            return this.CalculateBounds(labelObject, includeRotation);
        }
        
        /// <summary>
        /// Determines whether [is data valid] [the specified label object].
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <returns></returns>
        public bool IsDataValid(EntityBase labelObject)
        {
            // Lines carry no bound data, so every line counts as valid.
            return true;
        }

        /// <summary>
        /// Determines whether [is data valid] [the specified label object].
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="variableData">The variable data.</param>
        /// <returns></returns>
        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }
    }
}

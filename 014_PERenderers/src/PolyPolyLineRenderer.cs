/*
 * Draws an entity made of several polylines as path geometry and reports its size and bounds
 * scaled by the 96 DPI standard. Render validates the entity and picks a position: its own
 * position plus print offsets when printing, the centre of the drawing surface otherwise. It then
 * pushes rotation, opacity and an optional iOS scale, draws, and pops them again in reverse order.
 * DrawPolyPolyline groups consecutive polylines that share thickness and colours into one
 * PathGeometry, and DoDrawGeometry builds the brush and pen for each group. Cuttable entities get
 * an extra outline, made by temporarily replacing the pen and back colour in the overrides object.
 */
namespace PE.Renderers
{
    using System;
    using System.Drawing;
    using PE.UDF.Enumerations;
    using CymeNia.Common;
    using static CymeNia.Common.DI;
    using CymeNia.Common.ExtensionMethods;
    using CymeNia.UDF;
    using SharedCommonUtilities;

    /// <summary>
    /// Rendering object for PolyPolyLine objects.
    /// </summary>
    /// <seealso cref="PE.Renderers.IRenderer" />
    public class PolyPolyLineRenderer : IRenderer
    {
        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="labelObject">The label object.</param>
        /// <param name="drawMode">The draw mode.</param>
        /// <exception cref="System.ArgumentNullException">DrawingContext;DrawingContext cannot be null.</exception>
        /// <exception cref="System.ArgumentNullException">polyPolylineObject;polyPolylineObject cannot be null.</exception>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            // A fresh RenderOverride is used, so the OverridePen that the dash-style and
            // cut-outline code write goes to an object nobody else holds.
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
        /// <exception cref="System.ArgumentNullException">polyPolylineObject;polyPolylineObject cannot be null.</exception>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            // The cast turns any entity that is not a PolyPolyLineEntity, as well as null, into
            // the ArgumentNullException below.
            var polyPolyLineObject = labelObject as PolyPolyLineEntity;
            if (polyPolyLineObject == null)
            {
                throw new ArgumentNullException("polyPolylineObject", "polyPolylineObject cannot be null.");
            }

            // Hidden entities are skipped in Design mode before any transform is pushed, so no Pop
            // is owed.
            if (!polyPolyLineObject.CanShowOnScreen && drawMode == DrawMode.Design)
                return;

            // This check matters because DrawPolyPolyline reads PolyLines[0] as the style of the
            // first group.
            if (polyPolyLineObject.PolyLines.Count == 0)
                return;

            // The entity size is scaled by StandardDpiX/Y (96), so a width of 2 becomes 192. This
            // rectangle is used for the border and as the centre for rotation and scale.
            var width = polyPolyLineObject.Width * RasterizedDrawingContext.StandardDpiX;
            var height = polyPolyLineObject.Height * RasterizedDrawingContext.StandardDpiY;
            var size = new SizeF((float)width, (float)height);
            PointF position;
            // In Print mode the entity's position and the static print offset are added and then
            // scaled together: Position.X 1 with PrintOffsetX 0.25 gives 1.25 × 96 = 120.
            if (drawMode == DrawMode.Print)
            {
                position = new PointF((float)((polyPolyLineObject.Position.X + RenderOverride.PrintOffsetX) * RasterizedDrawingContext.StandardDpiX), (float)((polyPolyLineObject.Position.Y + RenderOverride.PrintOffsetY) * RasterizedDrawingContext.StandardDpiY));
            }

            else
            {
                position = new PointF(0, 0);
            }

            // The offset only survives in Print mode, because the non-Print branch below
            // overwrites position entirely.
            if (renderOverrides.PositionOffset.HasValue)
            {
                position = position.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
            }
            // The context must be a RasterizedDrawingContext, since the result is used on the next
            // line without a null check.
            var rasterizedDrawingContext = drawingContext as RasterizedDrawingContext;
            // Dividing the pixel size by the scale gives the surface size in 96-DPI units. A
            // 600-pixel-wide surface at DpiX 192 has ScaleX 2 and a usable width of 300.
            double usableWidth = rasterizedDrawingContext.Width / rasterizedDrawingContext.ScaleX;
            double usableHeight = rasterizedDrawingContext.Height / rasterizedDrawingContext.ScaleY;


            // When the device reports iOS, the usable size is multiplied by the display scale, so
            // the 300 above becomes 900 at scale 3.
            if (Container.GetInstance<IDevice>().IsiOS())
            {
                usableHeight *= Container.GetInstance<IDevice>().Display.Scale;
                usableWidth *= Container.GetInstance<IDevice>().Display.Scale;
            }

            if (drawMode != DrawMode.Print)
            {
                // Outside Print mode the entity is centred on the surface, with LineThickness
                // added to its size. A usable width of 300, width 192 and thickness 8 give X = 150
                // − 100 = 50.
                position = new PointF((float)(usableWidth / 2 - (width + polyPolyLineObject.LineThickness) / 2), (float)(usableHeight / 2 - (height + polyPolyLineObject.LineThickness) / 2));
            }
            var rectangle = new RectangleF(position, size);

            // Each rotation turns about the centre of rectangle. The entity's rotation and its
            // parent's are pushed separately and matched by the two Pops at the end of Render.
            if (polyPolyLineObject.Rotation != 0)
            {
                var center = rectangle.GetCenter();
                drawingContext.PushTransform(new RotateTransform(polyPolyLineObject.Rotation, center.X, center.Y));
            }

            if(labelObject.Parent != null && labelObject.Parent.Rotation != 0)
            {
                var center = rectangle.GetCenter();
                drawingContext.PushTransform(new RotateTransform(labelObject.Parent.Rotation, center.X, center.Y));
            }
            // The border is drawn inside the rotations but before the opacity pushes, so it keeps
            // full opacity. The error border takes precedence over the normal border and needs
            // both the colour and width overrides.
            if (drawMode == DrawMode.Design && (labelObject.HasError || (labelObject.Parent != null && labelObject.Parent.HasError)) && renderOverrides.OverrideErrorBorderColor.HasValue && renderOverrides.OverrideErrorBorderWidth.HasValue)
            {
                drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor.Value), renderOverrides.OverrideErrorBorderWidth.Value), rectangle); 
            }
            else if (labelObject.DrawBorder || (labelObject.Parent != null && labelObject.Parent.DrawBorder))
            {
                drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(labelObject.BorderColor), labelObject.BorderWidth), rectangle);
            }

            // Non-printable or greyed template entities are drawn at half opacity in Design and
            // Preview. A non-printable cuttable entity also gets opacity 0, which hides its normal
            // drawing while the cut outline, drawn after the Pops, stays visible.
            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && (!labelObject.CanPrint || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects ?? false))))
                drawingContext.PushOpacity(0.5f);
            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && !labelObject.CanPrint && labelObject.CanCut)
                drawingContext.PushOpacity(0);


            // angle holds the iOS scale factor read below. Whether it is positive decides if the
            // scale transform is popped.
            double angle = 0;
            // DrawPolyPolyline returns this offset unchanged, so every pass draws at the same
            // position.
            PointF pivot = position;

            // A recognised dash style writes a black OverridePen into renderOverrides, which then
            // replaces the pen of every group in DoDrawGeometry. Its thickness is used as given,
            // not scaled by DPI. An unrecognised value leaves OverridePen as it was.
            if (polyPolyLineObject.ContainsStringPropertyKey("PolyPolyLineDashStyleKey"))
            {
                var color = Color.FromArgb(255, 0, 0, 0);
                var dashStyle = polyPolyLineObject.GetStringProperty("PolyPolyLineDashStyleKey");
                switch (dashStyle)
                {
                    case "Dot":
                        renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 1);
                        renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.Dot;
                        break;
                    case "Dash":
                        renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 2);
                        renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.Dash;
                        break;
                    case "ELMLiteDot":
                        renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 1);
                        renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.ELMLiteDot;
                        break;
                    case "ThinDash":
                        renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 0.5);
                        renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.ThinDash;
                        break;
                    case "ThickDash":
                        renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 1);
                        renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.ThickDash;
                        break;
                    default:
                        break;
                }
            }
            // The scale applies only in Design mode on iOS and works about the rectangle centre.
            // It affects the main drawing but not the cut outline, which is drawn after the scale
            // is popped.
            if (polyPolyLineObject.ContainsDoublePropertyKey("iOSScale") && Container.GetInstance<IDevice>().IsiOS() && drawMode == DrawMode.Design)
            {
                angle = polyPolyLineObject.GetDoubleProperty("iOSScale");
                var center = rectangle.GetCenter();
                drawingContext.PushTransform(new ScaleTransform(angle, angle, center.X,center.Y));
            }
            pivot = DrawPolyPolyline(drawingContext, labelObject, renderOverrides, polyPolyLineObject, pivot);


            // Pops run in reverse push order: opacity 0, then half opacity, then the scale.
            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && !labelObject.CanPrint && labelObject.CanCut)
                drawingContext.Pop();

            if ((drawMode == DrawMode.Design || drawMode == DrawMode.Preview) && (!labelObject.CanPrint || (labelObject.IsTemplate && (renderOverrides.GrayTemplateObjects ?? false))))
                drawingContext.Pop();

            if (angle > 0)
                drawingContext.Pop();


            // The outline is drawn unless HideCutOutline is set to true. The caller's pen and back
            // colour are saved here and restored after the two passes.
            if (labelObject.CanCut && (!renderOverrides.HideCutOutline.HasValue || !renderOverrides.HideCutOutline.Value))
            {
                var pen = renderOverrides.OverridePen;
                var backColor = renderOverrides.OverrideBackColor;

                var color = Color.FromArgb(255, 0, 0, 0);

                renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 1f);
                // A transparent back colour makes DoDrawGeometry fill filled polylines with
                // transparent, so only the outline strokes show.
                renderOverrides.OverrideBackColor = Color.Transparent;
                pivot = DrawPolyPolyline(drawingContext, labelObject, renderOverrides, polyPolyLineObject, pivot);

                // A yellow dotted pen of width 2 is drawn along the same path over the black
                // width-1 pass.
                color = Color.Yellow;
                renderOverrides.OverridePen = new Pen(new SolidColorBrush(color), 2f);
                renderOverrides.OverridePen.DashStyle = PE.Renderers.DashStyles.Dot;

                pivot = DrawPolyPolyline(drawingContext, labelObject, renderOverrides, polyPolyLineObject, pivot);

                renderOverrides.OverridePen = pen;
                renderOverrides.OverrideBackColor = backColor;
            }

            // These Pops undo the two rotations pushed earlier. They repeat the push conditions,
            // so the counts match.
            if (polyPolyLineObject.Rotation != 0)
            {
                drawingContext.Pop();
            }

            if (labelObject.Parent != null && labelObject.Parent.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Draws the polyline contained in the PolyPolyLineObject.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderOverrides">The render overrides.</param>
        /// <param name="polyPolyLineObject">The poly poly line object.</param>
        private static PointF DrawPolyPolyline(DrawingContext drawingContext, EntityBase labelObject, IRenderOverrides renderOverrides, PolyPolyLineEntity polyPolyLineObject, PointF rPos)
        {
            // Consecutive polylines are collected as figures in one PathGeometry until thickness,
            // fill colour or stroke colour changes. Each group is drawn with the style of its
            // first polyline, including Filled and IsLineRounded, which the comparison does not
            // check.
            var figures = new Microsoft.Maui.Controls.Shapes.PathFigureCollection();
            var polyLinePath = new Microsoft.Maui.Controls.Shapes.PathGeometry();
            polyLinePath.Figures = figures;
            // Render returns early on an empty list, so this index is in range when called from
            // there.
            var previousPolyline = polyPolyLineObject.PolyLines[0];
            for (int j = 0; j < polyPolyLineObject.PolyLines.Count; j++)
            {
                var polyLine = polyPolyLineObject.PolyLines[j];

                // For a vertical line the first two points are shifted right by half the entity's
                // bounds width, and the polyline is replaced by a clone holding just those two
                // points; for example, X 1.0 with bounds width 0.2 becomes 1.1. At least two
                // points are needed here.
                if (polyPolyLineObject.IsVerticalLine)
                {
                    var point1 = new PointF((float)(polyLine.Points[0].X + polyPolyLineObject.GetBounds().Width / 2), polyLine.Points[0].Y);
                    var point2 = new PointF((float)(polyLine.Points[1].X + polyPolyLineObject.GetBounds().Width / 2), polyLine.Points[1].Y);
                    polyLine = polyPolyLineObject.PolyLines[j].Clone();
                    polyLine.Points.Clear();
                    polyLine.Points.Add(point1);
                    polyLine.Points.Add(point2);
                }
                
                 // This uses the possibly adjusted polyLine, so an entity flagged both vertical
                 // and horizontal gets both shifts.
                 if (polyPolyLineObject.IsHorizontalLine)
                {
                    var point1 = new PointF(polyLine.Points[0].X , (float)(polyLine.Points[0].Y + polyPolyLineObject.GetBounds().Height / 2));
                    var point2 = new PointF(polyLine.Points[1].X , (float)(polyLine.Points[1].Y +  polyPolyLineObject.GetBounds().Height / 2));
                    polyLine = polyPolyLineObject.PolyLines[j].Clone();
                    polyLine.Points.Clear();
                    polyLine.Points.Add(point1);
                    polyLine.Points.Add(point2);
                }

                // The first iteration compares PolyLines[0] with itself and does not flush. A
                // change flushes the group built so far, without the current polyline, and then
                // starts a new group with it.
                if (polyLine.Thickness != previousPolyline.Thickness
                    || polyLine.FillColor != previousPolyline.FillColor
                    || polyLine.StrokeColor != previousPolyline.StrokeColor)
                {
                    // FillRule is read from the entity, so every group drawn in one call shares
                    // it.
                    if ((labelObject as PolyPolyLineEntity).FillRule == FillRule.Nonzero)
                        polyLinePath.FillRule = Microsoft.Maui.Controls.Shapes.FillRule.Nonzero;
                    else
                        polyLinePath.FillRule = Microsoft.Maui.Controls.Shapes.FillRule.EvenOdd;
                    DoDrawGeometry(previousPolyline, drawingContext, renderOverrides, polyLinePath);
                    polyLinePath = new Microsoft.Maui.Controls.Shapes.PathGeometry();
                    figures = new  Microsoft.Maui.Controls.Shapes.PathFigureCollection();
                    polyLinePath.Figures = figures;
                    previousPolyline = polyLine;
                }

                var figure = new Microsoft.Maui.Controls.Shapes.PathFigure();
                var segments = new Microsoft.Maui.Controls.Shapes.PathSegmentCollection();
                figure.Segments = segments;
                // IsFilled is set on every figure. Whether anything is actually filled depends on
                // the brush from DoDrawGeometry, which is null for an unfilled polyline without a
                // transparent background.
                figure.IsClosed = polyLine.Closed;
                figure.IsFilled = true;
                figures.Add(figure);

                var pointCount = polyLine.Points.Count;

                var lastLinePoints = polyLine.Points;

                // Coordinates are converted with InchesToDots and then offset by rPos, which is
                // already in dots.
                figure.StartPoint = new Microsoft.Maui.Graphics.Point(lastLinePoints[0].X.InchesToDots() + rPos.X, lastLinePoints[0].Y.InchesToDots() + rPos.Y);

                // Each later point becomes a straight segment, so a one-point polyline yields a
                // figure with no segments.
                for (int i = 1; i < pointCount; i++)
                {
                    var lineSegment = new  Microsoft.Maui.Controls.Shapes.LineSegment();
                    lineSegment.Point = new Microsoft.Maui.Graphics.Point(lastLinePoints[i].X.InchesToDots() + rPos.X, lastLinePoints[i].Y.InchesToDots() + rPos.Y);
                    segments.Add(lineSegment);
                }
            }
            
            
            
            // The last group is flushed here, so each call draws at least one geometry.
            if ((labelObject as PolyPolyLineEntity).FillRule == FillRule.Nonzero)
                polyLinePath.FillRule = Microsoft.Maui.Controls.Shapes.FillRule.Nonzero;
            else
                polyLinePath.FillRule = Microsoft.Maui.Controls.Shapes.FillRule.EvenOdd;
            DoDrawGeometry(previousPolyline, drawingContext, renderOverrides, polyLinePath);
            return rPos;
        }

        /// <summary>
        /// Measures the specified label object using specific data.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="variableData">The variable data.</param>
        /// <returns></returns>
        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            // The variable data is ignored. Both overloads return the entity size scaled by 96, so
            // 1.5 × 0.5 becomes 144 × 48.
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
            // Bounds include rotation by default.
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
            var polyPolyLineObject = labelObject as PolyPolyLineEntity;
            if (polyPolyLineObject == null)
            {
                throw new ArgumentNullException("polyPolyLineObject", "polyPolyLineObject cannot be null.");
            }

            // Unlike Render, bounds use the entity's Position without print offsets or centring.
            var width = polyPolyLineObject.Width * RasterizedDrawingContext.StandardDpiX;
            var height = polyPolyLineObject.Height * RasterizedDrawingContext.StandardDpiY;
            var size = new SizeF((float)width, (float)height);
            var position = new PointF((float)(polyPolyLineObject.Position.X * RasterizedDrawingContext.StandardDpiX), (float)(polyPolyLineObject.Position.Y * RasterizedDrawingContext.StandardDpiY));
            var rectangle = new RectangleF(position, size);

            // Only the entity's own Rotation is applied here, not the parent rotation that Render
            // also pushes. TransformBounds supplies the rectangle for the rotated shape.
            if (includeRotation)
            {
                var center = rectangle.GetCenter();
                var rotation = new RotateTransform(polyPolyLineObject.Rotation, center.X, center.Y);
                rectangle = rotation.TransformBounds(rectangle);
            }

            return rectangle;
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
            // variableData is ignored.
            return this.CalculateBounds(labelObject, includeRotation);
        }

        /// <summary>
        /// Determines whether [is data valid] [the specified label object].
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <returns></returns>
        public bool IsDataValid(EntityBase labelObject)
        {
            // Every entity is reported valid, with or without variable data.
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

        /// <summary>
        /// Does the draw geometry.
        /// </summary>
        /// <param name="polyLine">The poly line.</param>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderOverrides">The render overrides.</param>
        private static void DoDrawGeometry(PolyLine polyLine, DrawingContext drawingContext, IRenderOverrides renderOverrides, Microsoft.Maui.Controls.Shapes.PathGeometry polyLinePath)
        {
            // Thickness is scaled by 96, so 0.01 becomes 0.96.
            var thickness = polyLine.Thickness * RasterizedDrawingContext.StandardDpiX;
            SolidColorBrush fillBrush = null;

            // A filled polyline uses its FillColor, replaced by OverrideBackColor when that is
            // set. An unfilled one gets a transparent brush only when DrawTransparentBackground is
            // true, and no fill otherwise.
            if (polyLine.Filled)
            {
                var colorFill = polyLine.FillColor;
                if (renderOverrides.OverrideBackColor.HasValue)
                {
                    colorFill = renderOverrides.OverrideBackColor.Value;
                }
                fillBrush = new SolidColorBrush(colorFill);
            }
            else if (renderOverrides.DrawTransparentBackground.GetValueOrDefault())
            {
                fillBrush = new SolidColorBrush(Color.Transparent);
            }
            var colorStroke = polyLine.StrokeColor;
            // OverrideBackColor also replaces the stroke colour, not only the fill.
            if (renderOverrides.OverrideBackColor.HasValue)
            {
                colorStroke = renderOverrides.OverrideBackColor.Value;
            }

            var strokeBrush = new SolidColorBrush(colorStroke);
            var pen = new Pen(strokeBrush, thickness);
            pen.LineJoin = polyLine.IsLineRounded ? Microsoft.Maui.Controls.Shapes.PenLineJoin.Round : Microsoft.Maui.Controls.Shapes.PenLineJoin.Miter;

            // An OverridePen replaces the whole pen, dropping the scaled thickness, stroke colour
            // and rounded join computed above.
            if (renderOverrides.OverridePen != null)
            {
                pen = renderOverrides.OverridePen;
            }

            drawingContext.DrawGeometry(fillBrush, pen, polyLinePath);
        }
    }
}

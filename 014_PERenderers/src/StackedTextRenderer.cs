/*
 * Draws a zone container entity whose rich-text children are stacked, and measures rich text for
 * it. Render checks its inputs and stores the container in an instance field that the drawing
 * helpers read. In print mode it first draws each child through the renderer the factory returns
 * for it. It then decides whether to draw guide lines, which are the dashed lines plus 45-degree
 * hatching. The hatching fills whatever part of the zone bounds is left after subtracting the
 * summed heights of the rich-text children, placed by vertical alignment and rotation. Pens and
 * the brush are created lazily, once per renderer instance, from the static DashedLineColor.
 */
using System;
using System.Drawing;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.UDF.Enumerations;


namespace PE.Renderers
{
    /// <summary>
    /// Provides functionality to render stacked text objects.
    /// </summary>
    public partial class StackedTextRenderer : IRenderer
    {
        /// <summary>
        /// Backing cache for Scale. It stays null until the first read of Scale.
        /// </summary>
        private static double? _scale;

        /// <summary>
        /// Gets the current device scale from the DI framework. Cached after the first value is received.
        /// </summary>
        public static double Scale
        {
            // The assignment inside the null-coalescing expression stores the DI container's
            // display scale on the first call. Later calls return the stored value without asking
            // the container again.
            get { return _scale ?? (double)(_scale = CymeNia.Common.DI.Container.GetInstance<SharedCommonUtilities.IDevice>().Display.Scale); }
        }

        /// <summary>
        /// Set on every Render call and read by the diagonal-line helpers, so those helpers only
        /// work after Render has assigned it.
        /// </summary>
        private ZoneContainerEntity _zoneContainerEntity;
        /// <summary>
        /// Solid pen used for the diagonal hatching and for the border drawn around each hatched
        /// area.
        /// </summary>
        private Pen _solidPen;
        private Pen _dashedPen;
        /// <summary>
        /// Shared by both pens. It captures DashedLineColor only when first created, so later
        /// changes to that static property do not affect an instance that has already rendered.
        /// </summary>
        private SolidColorBrush _brush;

        public static Color? OverrideWiremarkRichtextColor { get; set; }
        /// <summary>
        /// Read once per renderer instance by InitializePensAndBrushes to build the line brush.
        /// </summary>
        public static Color DashedLineColor { get; set; }


        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            // Delegates with a fresh RenderOverride, so callers that pass no overrides get that
            // object's defaults.
            Render(drawingContext, labelObject, drawMode, new RenderOverride());
        }

        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext", "drawingContext cannot be null.");
            }

            // A labelObject of any other type becomes null here and is rejected with
            // ArgumentNullException, even when it is not actually null.
            _zoneContainerEntity = labelObject as ZoneContainerEntity;

            if (_zoneContainerEntity == null)
                throw new ArgumentNullException("labelObject", "Parameter labelObject must be a valid ZoneContainerEntity.");


            InitializePensAndBrushes();


            // Only print mode draws the child entities here; other modes draw just the guide
            // lines. Each child is rendered through the three-argument overload, so
            // renderOverrides are not passed down to it.
            if (drawMode == DrawMode.Print)
            {
                foreach (var labelEntity in _zoneContainerEntity.LabelEntities)
                {
                    var renderer = RendererFactory.GetRenderer(labelEntity.TypeId);

                    // Child types the factory has no renderer for are skipped silently.
                    if (renderer == null)
                    {
                        continue;
                    }

                    renderer.Render(drawingContext, labelEntity, drawMode);
                }
            }

            if (renderOverrides == null) renderOverrides = new RenderOverride();

            bool showLines;
            // In print and preview the lines appear only when OverrideShowLinemodeLines is
            // explicitly true; a null or false value hides them. Every other draw mode always
            // shows them.
            if (drawMode == DrawMode.Print || drawMode == DrawMode.Preview )
            {
                showLines = renderOverrides != null && renderOverrides.OverrideShowLinemodeLines.HasValue && renderOverrides.OverrideShowLinemodeLines.Value;
            }
            else
            {
                showLines = true;
            }
            

            if (showLines)
            {
                DrawDashedLines(drawingContext, renderOverrides, drawMode);

                switch (_zoneContainerEntity.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        DrawDiagonalLinesTopJustified(drawingContext, renderOverrides);
                        break;

                    case VerticalAlignment.Center:
                        DrawDiagonalLinesCenterJustified(drawingContext, renderOverrides);
                        break;

                    case VerticalAlignment.Bottom:
                        DrawDiagonalLinesBottomJustified(drawingContext, renderOverrides);
                        break;

                    default:
                        // Any alignment other than top, center or bottom throws, but only when
                        // lines are shown. When lines are hidden, the alignment is never examined.
                        throw new ArgumentException("The specified vertical alignment is not supported");
                }
            }

        }

        /// <summary>
        /// Each field is filled only while it is null, so the objects are built on the first Render
        /// and reused afterwards. The dashed pen has a dash array of 8 followed by 3.
        /// </summary>
        private void InitializePensAndBrushes()
        {
            if (_brush == null) _brush = new SolidColorBrush(DashedLineColor);
            if (_solidPen == null) _solidPen = new Pen(_brush, 1);
            if (_dashedPen == null) _dashedPen = new Pen(_brush, 1)
                                                    {
                                                        DashStyle = new DashStyle(new[] { 8d, 3d })
                                                    };
        }

        /// <summary>
        /// Hatches the single empty strip left after top-aligned text. Example at rotation 0: a
        /// zone 100 by 60 dots with children 20 and 15 dots high gives a strip (0, 35, 100, 25)
        /// below the text.
        /// </summary>
        private void DrawDiagonalLinesTopJustified(DrawingContext drawingContext, IRenderOverrides renderOverrides)
        {
            // Zone bounds are kept in inches and converted to dots, the same unit as the summed
            // child heights.
            RectangleF labelRect = _zoneContainerEntity.ZoneBounds.InchesToDots();
            
            // Sum the ZoneContainerEntity's child RichTextEntity heights
            double richTextEntityHeightSum = _zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().Sum(r => r.Height.InchesToDots());

            // A rotation other than 0, 90, 180 or 270 matches no case and leaves this empty.
            // DrawDiagonalLinesInRectangle then draws no diagonals.
            RectangleF emptyZone = RectangleF.Empty;

            switch (_zoneContainerEntity.Rotation)
            {
                case 0d:
                    emptyZone = new RectangleF(
                       0,
                       (float)richTextEntityHeightSum,
                       labelRect.Width,
                       (float)Math.Max(0, labelRect.Height - richTextEntityHeightSum));
                    // Calculate the area that the lines should be drawn in
                    break;

                // At 90 and 270 degrees the text stacks along the width. That is why the height
                // sum is subtracted from labelRect.Width in these cases.
                case 90d:
                    emptyZone = new RectangleF(0,
                        0,
                        (float)Math.Max(0, labelRect.Width - richTextEntityHeightSum),
                        labelRect.Height);
                    // Calculate the area that the lines should be drawn in
                    break;

                case 180d:
                    emptyZone = new RectangleF(
                        0,
                        0,
                        labelRect.Width,
                        (float)Math.Max(0, labelRect.Height - richTextEntityHeightSum));
                    // Calculate the area that the lines should be drawn in
                    break;

                case 270d:
                    emptyZone = new RectangleF(
                        (float)richTextEntityHeightSum,
                        0,
                        (float)Math.Max(0, labelRect.Width - richTextEntityHeightSum),
                        labelRect.Height);
                    // Calculate the area that the lines should be drawn in
                    break;
            }


            // The strip is computed relative to the zone's origin. It is moved to the zone's
            // position only when the override flag is true, so otherwise it is drawn relative to
            // (0, 0).
            if (renderOverrides.OverrideShowLinemodeLines.HasValue && renderOverrides.OverrideShowLinemodeLines.Value)
            {
                emptyZone.Offset(labelRect.X, labelRect.Y);
            }


            DrawDiagonalLinesInRectangle(drawingContext, emptyZone, _solidPen, _zoneContainerEntity.Rotation);
        }

        /// <summary>
        /// Mirror of the top-justified case: the empty strip sits on the opposite side of the text.
        /// At rotation 0 with the same 100 by 60 zone and 35 dots of text, the strip is (0, 0, 100,
        /// 25).
        /// </summary>
        private void DrawDiagonalLinesBottomJustified(DrawingContext drawingContext, IRenderOverrides renderOverrides)
        {
            RectangleF labelRect = _zoneContainerEntity.ZoneBounds.InchesToDots();

            // Sum the ZoneContainerEntity's child RichTextEntity heights
            double richTextEntityHeightSum = _zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().Sum(r => r.Height.InchesToDots());

            RectangleF emptyZone = RectangleF.Empty;

            switch (_zoneContainerEntity.Rotation)
            {
                case 0d:
                    emptyZone = new RectangleF(
                      0,
                      0,
                      labelRect.Width,
                      (float)Math.Max(0, labelRect.Height - richTextEntityHeightSum));
                    // Calculate the area that the lines should be drawn in
                    break;

                case 90d:
                    emptyZone = new RectangleF(
                        (float)richTextEntityHeightSum,
                        0,
                        (float)Math.Max(0, labelRect.Width - richTextEntityHeightSum),
                        labelRect.Height);
                    // Calculate the area that the lines should be drawn in
                    break;

                case 180d:
                    emptyZone = new RectangleF(
                        0,
                         (float)richTextEntityHeightSum,
                        labelRect.Width,
                        (float)Math.Max(0, labelRect.Height - richTextEntityHeightSum));
                    // Calculate the area that the lines should be drawn in
                    break;

                case 270d:
                    emptyZone = new RectangleF(
                        0,
                        0,
                         (float)Math.Max(0, labelRect.Width - richTextEntityHeightSum),
                        labelRect.Height);
                    // Calculate the area that the lines should be drawn in
                    break;
            }

            if (renderOverrides.OverrideShowLinemodeLines.HasValue && renderOverrides.OverrideShowLinemodeLines.Value)
            {
                emptyZone.Offset(labelRect.X, labelRect.Y);
            }

            DrawDiagonalLinesInRectangle(drawingContext, emptyZone, _solidPen, _zoneContainerEntity.Rotation);
        }

        /// <summary>
        /// Centred text leaves two equal strips, one on each side. Example at rotation 0: height 60
        /// with 20 dots of text gives topExtent 20. The strips are (0, 0, 100, 20) and (0, 40, 100,
        /// 20).
        /// </summary>
        private void DrawDiagonalLinesCenterJustified(DrawingContext drawingContext, IRenderOverrides renderOverrides)
        {
            RectangleF labelRect = _zoneContainerEntity.ZoneBounds.InchesToDots();

            // Sum the ZoneContainerEntity's child RichTextEntity heights
            double richTextEntityHeightSum = _zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().Sum(r => r.Height.InchesToDots());

            RectangleF emptyZoneTopOrLeft = RectangleF.Empty;
            RectangleF emptyZoneBottomOrRight = RectangleF.Empty;

            switch (_zoneContainerEntity.Rotation)
            {
                case 0d:
                case 180d:
                    // Calculate the empty areas that the lines should be drawn in
                    var topExtent = Math.Max(0, (labelRect.Height - richTextEntityHeightSum) / 2);
                    emptyZoneTopOrLeft = new RectangleF(0, 0, labelRect.Width, (float)topExtent);
                    // The second strip starts at Height minus topExtent, so it ends flush with the
                    // zone's far edge.
                    emptyZoneBottomOrRight = new RectangleF(0, (float)Math.Max(0, labelRect.Height - topExtent), labelRect.Width, (float)topExtent);
                    break;
                case 90d:
                case 270d:
                    // Calculate the empty areas that the lines should be drawn in
                    var leftExtent = Math.Max(0, (labelRect.Width - richTextEntityHeightSum) / 2);
                    emptyZoneTopOrLeft = new RectangleF(0, 0, (float)leftExtent, labelRect.Height);
                    // Same split as above, along the width, for the rotated layouts.
                    emptyZoneBottomOrRight = new RectangleF((float)(labelRect.Width - leftExtent), 0, (float)leftExtent, labelRect.Height);
                    break;
            }

            // Both strips are shifted together so they keep their positions relative to each
            // other.
            if (renderOverrides.OverrideShowLinemodeLines.HasValue && renderOverrides.OverrideShowLinemodeLines.Value)
            {
                emptyZoneTopOrLeft.Offset(labelRect.X, labelRect.Y);

                emptyZoneBottomOrRight.Offset(labelRect.X, labelRect.Y);
            }

            DrawDiagonalLinesInRectangle(drawingContext, emptyZoneTopOrLeft, _solidPen, _zoneContainerEntity.Rotation);
            DrawDiagonalLinesInRectangle(drawingContext, emptyZoneBottomOrRight, _solidPen, _zoneContainerEntity.Rotation);
        }

        /// <summary>
        /// Fills rect with parallel 45-degree lines, then draws its outline. Rotations 0 and 180
        /// step the lines across the width; every other rotation steps them down the height.
        /// </summary>
        private void DrawDiagonalLinesInRectangle(DrawingContext drawingContext, RectangleF rect, Pen pen, double rotation)
        {
            if (rotation == 0 || rotation == 180)
            {
                // Horizontal run of each line for a 45 degree slope (0.7853981633974483 is 45 degrees in radians)
                var vertical = rect.Height / Math.Tan(0.7853981633974483);

                // The step is the run plus half the pen thickness. With a 25-dot-high strip, 100
                // wide, and a 1-dot pen, the step is 25.5 and lines start at 0, 25.5, 51 and 76.5.
                // The last line ends at 101.5, which is past the right edge.
                for (double lefter = rect.Left; lefter < rect.Right; lefter += (vertical) + (pen.Thickness / 2.0))
                {
                    drawingContext.DrawLine(pen, new PointF((float)lefter, rect.Bottom), new PointF((float)(lefter + vertical), rect.Top));
                }
            }
            else
            {
                // Vertical run of each line for a 45 degree slope (0.7853981633974483 is 45 degrees in radians)
                var horz = rect.Width / Math.Tan(0.7853981633974483);

                // Same stepping along the height. With a zero-size rectangle the loop condition is
                // false at once, so no lines are drawn.
                for (double top = rect.Top; top < rect.Bottom; top += (horz) + (pen.Thickness / 2.0))
                {
                    drawingContext.DrawLine(pen, new PointF(rect.Left, (float)top), new PointF(rect.Right, (float)(top + horz)));
                }
            }

            // Draw a border around the area of the diagonal lines
            drawingContext.DrawRectangle(null, pen, rect);
        }

        /// <summary>
        /// Only accepts a RichTextEntity. Any other type throws ArgumentNullException. The entity's
        /// own Value is measured through the two-argument overload.
        /// </summary>
        public SizeF Measure(EntityBase labelObject)
        {
            var richTextEntity = labelObject as RichTextEntity;

            if (richTextEntity == null)
            {
                throw new ArgumentNullException("textObject", "textObject cannot be null.");
            }


            var labelObjectSize = Measure(richTextEntity, richTextEntity.Value);

            return labelObjectSize;
        }

        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            // Variable data that is not a RichTextDocument becomes null here before being handed
            // to RichTextRenderer.Measure.
            var value = variableData as RichTextDocument;

            var size = RichTextRenderer.Measure(labelObject, value);

            return size;
        }

        public RectangleF CalculateBounds(EntityBase labelObject)
        {
            throw new NotImplementedException();
        }

        public RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            throw new NotImplementedException();
        }

        public RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            throw new NotImplementedException();
        }

        public bool IsDataValid(EntityBase labelObject)
        {
            throw new NotImplementedException();
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            throw new NotImplementedException();
        }

        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds)
        {
            throw new NotImplementedException();
        }

        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<AutoFitData>> cache)
        {
            throw new NotImplementedException();
        }
    }
}

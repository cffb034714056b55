/*
 * Lays out a LinearWithAddonBarcodeModel as the main bars, a gap one quiet zone wide, then the
 * addon bars. MeasureSize, Draw, DrawWithSpaceForText and MeasureSpaceForText all read the same
 * four width and height properties, so changing them between measuring and drawing changes the
 * layout. Both draw methods wrap the addon in PushTransform and Pop, which returns the drawing
 * context to its starting origin. DrawWithSpaceForText also lowers or stretches bars to leave room
 * for text, and MeasureSpaceForText returns the rectangles where that text can go. Each method
 * casts its model argument to LinearWithAddonBarcodeModel, so any other model type throws
 * InvalidCastException.
 */
namespace PE.BarcodeLibrary.Droid.Renderers
{
    using System.Drawing;
    using System.Linq;
    using PE.BarcodeLibrary.Encoders.Barcodemodel;
    using PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon;
    using PE.BarcodeLibrary.Renderers;
    using PE.BarcodeLibrary.Renderers.Interfaces;
    using PE.Renderers;
    using CymeNia.UDF;

    public class LinearWithAddonBarcodeRenderer : ISupportSpaceForText, IBarcodeRenderer
    {
        /// <summary>
        /// QuietZoneSize counts thin blocks, so one quiet zone is ThinBlockWidth * QuietZoneSize
        /// wide.
        /// </summary>
        public LinearWithAddonBarcodeRenderer(
            double thinBlockWidth,
            double wideBlockWidth,
            double blockHeight,
            int quietZoneSize)
        {
            this.ThinBlockWidth = thinBlockWidth;
            this.WideBlockWidth = wideBlockWidth;
            this.BlockHeight = blockHeight;
            this.QuietZoneSize = quietZoneSize;
        }

        public double ThinBlockWidth { get; set; }
        public double WideBlockWidth { get; set; }
        public double BlockHeight { get; set; }
        public int QuietZoneSize { get; set; }

        public System.Drawing.PointF CalculatePosition()
        {
            // The symbol starts one quiet zone in from the left at y 0; e.g. thin width 2 and
            // quiet zone 10 give x = 20.
            return new System.Drawing.PointF((float)(ThinBlockWidth * QuietZoneSize), 0);
        }

        public System.Drawing.SizeF MeasureSize(PE.BarcodeLibrary.Encoders.Barcodemodel.BarcodeModel barcodeModel)
        {
            var model = (LinearWithAddonBarcodeModel)barcodeModel;
            // Counts three quiet-zone widths, one of them the gap Draw leaves between main and
            // addon; with thin width 2 and quiet zone 10 that is 60 before any bars.
            double width = (ThinBlockWidth * QuietZoneSize) * 3;
            // Bar widths come from the thin and wide counts of both models; the height is just
            // BlockHeight.
            width += (model.MainModel.GetThinBarCount() +
                model.AddonModel.GetThinBarCount()) * ThinBlockWidth;
            width += (model.MainModel.GetWideBarCount() + 
                model.AddonModel.GetWideBarCount()) * WideBlockWidth;
            return new System.Drawing.SizeF((float)width, (float)BlockHeight);
        }

        public void Draw(PE.Renderers.DrawingContext drawingContext, PE.Renderers.Brush brush, PE.Renderers.Pen pen, PE.BarcodeLibrary.Encoders.Barcodemodel.BarcodeModel barcodeModel)
        {
            var model = (LinearWithAddonBarcodeModel)barcodeModel;

            //Rendering MainModel
            var segmentRenderer = new SegmentRenderer(ThinBlockWidth, WideBlockWidth, BlockHeight);
            // Main blocks are drawn from the current origin; no leading quiet zone is added here.
            var blocks = model.MainModel.GetBlocks().ToArray();
            segmentRenderer.Draw(drawingContext, brush, pen, blocks);

            //Push offset for addon
            double offset = segmentRenderer.Measure(blocks).Width + ThinBlockWidth * QuietZoneSize;

            // The addon starts after the measured main width plus one quiet zone, matching the gap
            // counted in MeasureSize.
            drawingContext.PushTransform(new PE.Renderers.TranslateTransform(offset, 0));

            //Rendering AddonModel
            var blocksForAddon = model.AddonModel.GetBlocks().ToArray();
            segmentRenderer.Draw(drawingContext, brush, pen, blocksForAddon);

            //Pop offset = to start of origin barcode (starting point)
            drawingContext.Pop();

        }

        /// <summary>
        /// textOffset is in thin-block units while textHeight is an absolute length; the text
        /// position decides whether the main data bars move down and how far the addon moves.
        /// </summary>
        public void DrawWithSpaceForText(PE.Renderers.DrawingContext drawingContext, PE.Renderers.Brush brush, PE.Renderers.Pen pen, PE.BarcodeLibrary.Encoders.Barcodemodel.BarcodeModel barcodeModel, double textOffset, double textHeight, CymeNia.UDF.PositionPoint textPosition)
        {
            var model = (LinearWithAddonBarcodeModel)barcodeModel;
            //here we check if the text should be under or above barcode
            bool topOver = (textPosition == PositionPoint.TopMiddle || textPosition == PositionPoint.TopMiddle || textPosition == PositionPoint.TopLeft || textPosition == PositionPoint.AutoTextTop);
            bool textOverOrUnder = (textPosition == PositionPoint.TopMiddle || textPosition == PositionPoint.TopMiddle || textPosition == PositionPoint.TopLeft || textPosition == PositionPoint.AutoText);
            //initial offset setting
            double offsetX = 0;
            // For positions outside textOverOrUnder, data bars drop by textOffset thin blocks plus
            // one text height; e.g. textOffset 2, thin width 1 and textHeight 10 give 12.
            double offsetY = textOverOrUnder ? 0 : ((textOffset * ThinBlockWidth) + textHeight);
            // When topOver, the addon drops half a text height, and because its renderer is half a
            // text height shorter its bottom stays at BlockHeight.
            double addonOffSet = topOver ? (textHeight / 2) : ((textOffset * ThinBlockWidth) + textHeight);


            // Three bar heights are used: guards half a text height taller than data bars, and the
            // addon half a text height shorter.
            var segmentRenderer = new SegmentRenderer(ThinBlockWidth, WideBlockWidth, BlockHeight + (textHeight / 2));
            var segmentRendererPartial = new SegmentRenderer(ThinBlockWidth, WideBlockWidth, BlockHeight);
            var segmentRendererAddOn = new SegmentRenderer(ThinBlockWidth, WideBlockWidth, BlockHeight - (textHeight / 2));

            // Segments are drawn one at a time so each gets its own vertical offset; segments that
            // are neither Guard nor Data are not drawn and do not advance offsetX.
            foreach (var segment in model.MainModel.GetSegments())
            {
                if (segment.GetSegmentType() == SegmentType.Guard)
                {
                    // Guards move down by the data offset less half a text height; with their extra
                    // half text height their bottoms line up with the shifted data bars.
                    drawingContext.PushTransform(new PE.Renderers.TranslateTransform(offsetX, textOverOrUnder ? 0 : offsetY - textHeight / 2));
                    segmentRenderer.Draw(drawingContext, brush, pen, segment.ToArray());
                    drawingContext.Pop();
                    offsetX += segmentRenderer.Measure(segment).Width;

                }
                else if (segment.GetSegmentType() == SegmentType.Data)
                {
                    // With the numbers above, data bars span y 12 to BlockHeight + 12, the same
                    // bottom as guards that start at 7 with height BlockHeight + 5.
                    drawingContext.PushTransform(new PE.Renderers.TranslateTransform(offsetX, offsetY));
                    segmentRendererPartial.Draw(drawingContext, brush, pen, segment.ToArray());
                    drawingContext.Pop();
                    offsetX += segmentRendererPartial.Measure(segment).Width;
                }
            }
            //Push offset for addon
            offsetX += ThinBlockWidth * QuietZoneSize;
            // The addon starts one quiet zone after the last main segment, as in Draw.
            drawingContext.PushTransform(new PE.Renderers.TranslateTransform(offsetX, addonOffSet));

            //Rendering AddonModel with space for text
            var blocksForAddon = model.AddonModel.GetBlocks().ToArray();
            // The addon is drawn as a single block list, so it moves down as a whole by
            // addonOffSet.
            segmentRendererAddOn.Draw(drawingContext, brush, pen, blocksForAddon);

            //Pop offset = to start of origin barcode (starting point)
            drawingContext.Pop();
        }

        /// <summary>
        /// Returns text areas in the same x coordinates as the bars, with a left quiet zone first.
        /// Depending on the position, it gives either a band under each data run with a quiet-zone
        /// band on each side, or one band across the whole main symbol. A final band for the addon
        /// is always added.
        /// </summary>
        public System.Drawing.RectangleF[] MeasureSpaceForText(PE.BarcodeLibrary.Encoders.Barcodemodel.BarcodeModel barcodeModel, double textOffset, double textHeight, CymeNia.UDF.PositionPoint textPosition)
        {
            var model = (LinearWithAddonBarcodeModel)barcodeModel;
            var segmentRenderer = new SegmentRenderer(ThinBlockWidth, WideBlockWidth, BlockHeight);

            double offsetX = ThinBlockWidth * QuietZoneSize;
            // Top positions put the text band at y 0; the others put it textOffset thin blocks
            // below the bars, measured from BlockHeight.
            double offsetYForText =
                (textPosition == PositionPoint.TopMiddle
                || textPosition == PositionPoint.TopLeft
                || textPosition == PositionPoint.TopRight
                || textPosition == PositionPoint.AutoTextTop) ?
                0 : (textOffset * ThinBlockWidth) + (BlockHeight);
            // Only TopOver and BottomOver split the text around the guards; the other positions
            // get one band above or below the whole main symbol.
            bool textOverOrUnder = (textPosition == PositionPoint.AutoTextTop || textPosition == PositionPoint.AutoText);

            // The addon band goes below the bars for the bottom positions and AutoTextTop, and at
            // y 0 otherwise.
            double offsetYForAddon =
                 (textPosition == PositionPoint.AutoTextTop
                 || textPosition == PositionPoint.BottomMiddle
                 || textPosition == PositionPoint.BottomLeft
                 || textPosition == PositionPoint.BottomRight) ?
                 (textOffset * ThinBlockWidth) + (BlockHeight) : 0;
                
            var rectangles = new System.Collections.Generic.List<System.Drawing.RectangleF>();
            var segments = model.MainModel.GetSegments().ToArray();

            // mainWidth is the running x, starting after the left quiet zone.
            double mainWidth = offsetX;
            if (textOverOrUnder) 
            {        
                // Quiet-zone-wide band at x 0. RectangleF is a struct, so the copy added here
                // keeps x 0 when quarantine.X changes below.
                var quarantine = new System.Drawing.RectangleF(0, (float)offsetYForText, (float)offsetX, (float)textHeight);
                rectangles.Add(quarantine);
                for (int i = 0; i < segments.Length; i++)
                {
                    var segment = segments[i];
                    var segIndex = i;
                    // Extends segIndex over the run of segments sharing this segment's type, so
                    // adjacent data segments share one rectangle.
                    while (segIndex + 1 < segments.Length && segment.GetSegmentType() == segments[segIndex + 1].GetSegmentType())
                    {
                        segIndex++;
                    }

                    var newWidth = 0D;
                    for (int j = i; j <= segIndex; j++)
                    {
                        newWidth += segmentRenderer.Measure(segments[j]).Width;
                    }

                    // Only data runs get text; guard runs just advance mainWidth. For an EAN-13
                    // layout (guard, six data, center guard, six data, end guard) this gives two
                    // bands, one per half.
                    if (segment.GetSegmentType() == SegmentType.Data)
                    {
                        rectangles.Add(new System.Drawing.RectangleF((float)mainWidth, (float)offsetYForText, (float)newWidth, (float)textHeight));
                    }

                    mainWidth += newWidth;
                    // Jumps to the end of the run; the loop increment then moves to the first
                    // segment of the next run.
                    i = segIndex;
                }
                // A second quiet-zone band sits right after the main symbol; adding its width
                // leaves mainWidth at the start of the addon.
                quarantine.X = (float)mainWidth;
                rectangles.Add(quarantine);
                mainWidth += quarantine.Width;
            }
            else
            {
                // One band spans all main blocks from the left quiet zone; mainWidth then moves
                // past the main symbol and the gap.
                var mainWidthBlock = segmentRenderer.Measure(
                     model.MainModel.GetBlocks().ToArray()).Width;
                rectangles.Add(new System.Drawing.RectangleF((float)mainWidth, (float)offsetYForText, (float)mainWidthBlock, (float)textHeight));
                mainWidth += mainWidthBlock + offsetX;
            }
            
            double addonWidth = segmentRenderer.Measure(
                 model.AddonModel.GetBlocks().ToArray()).Width;
            // The addon band is as wide as the addon blocks and is always the last entry in the
            // returned array.
            rectangles.Add(new System.Drawing.RectangleF(
                (float)mainWidth, (float)offsetYForAddon, (float)addonWidth, (float)textHeight));

            return rectangles.ToArray();
        }
    }
}

/*
 * Draws one-dimensional barcodes as runs of thin and wide bars, and measures them with a quiet
 * zone, counted in thin widths, on each side. Draw chooses one of three paths: interleaved 2 of 5
 * with optional bearer bars, four-state bars when the model carries bar heights, or a plain
 * segment renderer. For text placed inside the code, DrawWithSpaceForText shifts data and guard
 * segments by different amounts. MeasureSpaceForText returns the matching text areas. Both walk
 * the model's segments left to right, and drawing starts at x 0, so callers translate by
 * CalculatePosition first.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using Sharpen;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Renderers.Interfaces;
using PE.Renderers;

namespace PE.BarcodeLibrary.Renderers
{
    public class LinearBarcodeRenderer : ISupportSpaceForText
    {
        /// <summary>
        /// Bar widths and the bar height are in drawing units, while _quietZoneSize counts thin
        /// widths. The setters store values without any check.
        /// </summary>
        private double _thinBlockWidth;
        private double _wideBlockWidth;
        private double _blockHeight;
        private double _quietZoneSize;

        public LinearBarcodeRenderer(double thinBlockWidth, double wideBlockWidth, double blockHeight, double quietZoneSize)
        {
            _thinBlockWidth = thinBlockWidth;
            _wideBlockWidth = wideBlockWidth;
            _blockHeight = blockHeight;
            _quietZoneSize = quietZoneSize;
        }

        public virtual double GetThinBlockWidth()
        {
            return _thinBlockWidth;
        }

        public virtual void SetThinBlockWidth(double thinBlockWidth)
        {
            _thinBlockWidth = thinBlockWidth;
        }

        public virtual double GetWideBlockWidth()
        {
            return _wideBlockWidth;
        }

        public virtual void SetWideBlockWidth(double wideBlockWidth)
        {
            _wideBlockWidth = wideBlockWidth;
        }

        public virtual double GetBlockHeight()
        {
            return _blockHeight;
        }

        public virtual void SetBlockHeight(double blockHeight)
        {
            _blockHeight = blockHeight;
        }

        public virtual double GetQuietZoneSize()
        {
            return _quietZoneSize;
        }

        public virtual void SetQuietZoneSize(double quietZoneSize)
        {
            _quietZoneSize = quietZoneSize;
        }

        /// <summary>
        /// The bars start after the left quiet zone, at the thin width times the quiet zone count,
        /// with y 0. Example: a thin width of 1.5 and a quiet zone of 10 give x 15.
        /// </summary>
        public virtual PointF CalculatePosition()
        {
            return new PointF((float)(_thinBlockWidth * _quietZoneSize), 0);
        }

        /// <summary>
        /// Width adds every thin and wide bar plus one quiet zone on each side. Example: thin 1,
        /// wide 3, 20 thin and 10 wide bars, and quiet zone 10 give 20 + 30 + 20 = 70. Height is
        /// the bar height alone, without text. A model that is not a LinearBarcodeModel fails the
        /// cast.
        /// </summary>
        public virtual SizeF MeasureSize(BarcodeModel barcodeModel)
        {
            LinearBarcodeModel linearBarcodeModel = (LinearBarcodeModel)barcodeModel;
            double width = linearBarcodeModel.GetThinBarCount() * _thinBlockWidth +
                           linearBarcodeModel.GetWideBarCount() * _wideBlockWidth +
                           _thinBlockWidth * _quietZoneSize * 2;
            return new SizeF((float)width, (float)_blockHeight);
        }

        public virtual void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel)
        {
            LinearBarcodeModel linearBarcodeModel = (LinearBarcodeModel)barcodeModel;

            // Interleaved 2 of 5 and ITF-14 share the bearer-bar path. Other types are drawn as
            // four-state bars when the model's maximum bar height is above 0, and as plain
            // segments otherwise.
            switch (barcodeModel.GetBarcodeType())
            {
                case BarcodeType.Interleaved2of5:
                    DrawInterleaved25(drawingContext, brush, pen, linearBarcodeModel);
                    break;
                case BarcodeType.ITF14:
                    DrawInterleaved25(drawingContext, brush, pen, linearBarcodeModel);
                    break;
                default:
                    IList<Block> blocks = linearBarcodeModel.GetBlocks();
                    if (linearBarcodeModel.GetMaxBarHeight() > 0)
                    {
                        DrawFourState(drawingContext, brush, pen, blocks);
                        break;
                    }
                    SegmentRenderer segmentRenderer = new SegmentRenderer(_thinBlockWidth, _wideBlockWidth, _blockHeight);
                    segmentRenderer.Draw(drawingContext, brush, pen, blocks);
                    break;
            }
        }

        /// <summary>
        /// A 4-state model's bars (a model whose blocks carry heights): each bar covers the middle
        /// third of the block height, the tracker, and reaches up to the top when its height has
        /// bit 1 and down to the bottom when it has bit 2.
        /// </summary>
        public virtual void DrawFourState(DrawingContext drawingContext, Brush brush, Pen pen, IList<Block> blocks)
        {
            // x advances by every block's width, filled or not, so spaces keep their place.
            // Example: bar height 30 gives a third of 10. Height 0 draws 10 to 20, 1 draws 0 to
            // 20, 2 draws 10 to 30, and 3 draws the full 0 to 30.
            double x = 0;
            double third = _blockHeight / 3;
            foreach (Block block in blocks)
            {
                double width = block.IsWide() ? _wideBlockWidth : _thinBlockWidth;
                if (block.IsFilled())
                {
                    double top = (block.GetHeight() & 1) != 0 ? 0 : third;
                    double bottom = (block.GetHeight() & 2) != 0 ? _blockHeight : 2 * third;
                    drawingContext.DrawRectangle(brush, pen, new RectangleF((float)x, (float)top, (float)width, (float)(bottom - top)));
                }
                x += width;
            }
        }

        /// <summary>
        /// Draws the bars first, then bearer bars four thin widths thick at the top and bottom
        /// across the summed bar width. A bearer box adds vertical bars of the same thickness at
        /// both ends. The bearers lie inside the bar height and overlap the bars rather than adding
        /// height.
        /// </summary>
        public virtual void DrawInterleaved25(DrawingContext drawingContext, Brush brush, Pen pen, LinearBarcodeModel model)
        {
            IList<Block> blocks = model.GetBlocks();
            SegmentRenderer segmentRenderer = new SegmentRenderer(_thinBlockWidth, _wideBlockWidth, _blockHeight);

            segmentRenderer.Draw(drawingContext, brush, pen, blocks);
            // Example: 40 thin and 16 wide blocks at widths 1 and 3 span 40 + 48 = 88.
            double barcodeWidth = blocks.Sum(block => block.IsWide()
                                    ? _wideBlockWidth
                                    : _thinBlockWidth);

            // Bearer bar
            if (model.BearerBars == Bearer.BearerBars || model.BearerBars == Bearer.BearerBox)
            {
                drawingContext.DrawRectangle(brush, pen, new RectangleF(0,
                                                                        0,
                                                                        (float)barcodeWidth,
                                                                        (float)(_thinBlockWidth * 4)));
                drawingContext.DrawRectangle(brush, pen, new RectangleF(0,
                                                                        (float)(_blockHeight - _thinBlockWidth * 4),
                                                                        (float)barcodeWidth,
                                                                        (float)(_thinBlockWidth * 4)));
            }

            // Bearer box
            if (model.BearerBars == Bearer.BearerBox)
            {
                drawingContext.DrawRectangle(brush, pen, new RectangleF(0,
                                                                        0,
                                                                        (float)(_thinBlockWidth * 4),
                                                                        (float)(_blockHeight)));
                drawingContext.DrawRectangle(brush, pen, new RectangleF((float)(barcodeWidth - _thinBlockWidth * 4),
                                                                        0,
                                                                        (float)(_thinBlockWidth * 4),
                                                                        (float)(_blockHeight)));
            }
        }

        /// <summary>
        /// Guards use a renderer half a text height taller than the data bars. Example: bar height
        /// 50, text height 10, offset 2, thin width 1, text above. Data bars span 12 to 62 and
        /// guards span 7 to 62. With text below, data bars span 0 to 50 and guards 0 to 55.
        /// </summary>
        public virtual void DrawWithSpaceForText(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition)
        {
            LinearBarcodeModel linearBarcodeModel = (LinearBarcodeModel)barcodeModel;
            SegmentRenderer guardSegmentRenderer = new SegmentRenderer(_thinBlockWidth, _wideBlockWidth, _blockHeight + textHeight / 2);
            SegmentRenderer dataSegmentRenderer = new SegmentRenderer(_thinBlockWidth, _wideBlockWidth, _blockHeight);

            // Bottom and auto positions put the text below the bars, so the bars start at the top.
            // For other positions the data bars drop by the scaled offset plus the text height,
            // and the guards drop by half a text height less, so both end together while the guards stay taller.
            bool showTextTop = textPosition == PositionPoint.BottomMiddle || textPosition == PositionPoint.AutoText;

            double xPosition = 0;
            // The offset is counted in thin widths here, while the general layout in
            // BarcodeLibraryRenderer adds TextOffset unscaled.
            double yPosition = showTextTop ? 0 : (textOffset * _thinBlockWidth + textHeight);

            // Segments that are neither guard nor data are skipped and do not move x.
            foreach (Segment segment in linearBarcodeModel.GetSegments())
            {
                if (segment.GetSegmentType() == SegmentType.Guard)
                {
                    // Guards drop by the data shift less half a text height; with their extra half
                    // text height their bottom lines up with the data bars.
                    drawingContext.PushTransform(new TranslateTransform(xPosition, showTextTop ? 0 : yPosition - textHeight / 2));
                    guardSegmentRenderer.Draw(drawingContext, brush, pen, Arrays.AsList(segment.ToArray()));
                    drawingContext.Pop();
                    // Each segment advances x by its own renderer's measured width.
                    // MeasureSpaceForText, by contrast, measures guards with the data renderer.
                    xPosition += guardSegmentRenderer.Measure(segment).Width;
                }
                else if (segment.GetSegmentType() == SegmentType.Data)
                {
                    drawingContext.PushTransform(new TranslateTransform(xPosition, yPosition));
                    dataSegmentRenderer.Draw(drawingContext, brush, pen, Arrays.AsList(segment.ToArray()));
                    drawingContext.Pop();
                    xPosition += dataSegmentRenderer.Measure(segment).Width;
                }
            }
        }

        /// <summary>
        /// Returns the left quiet zone, one area for each run of data segments, and the right quiet
        /// zone, in left-to-right order. For bottom and auto positions the areas sit below the
        /// bars, at the block height plus the offset in thin widths, as drawing sets it.
        /// </summary>
        public virtual RectangleF[] MeasureSpaceForText(BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition)
        {
            LinearBarcodeModel linearBarcodeModel = (LinearBarcodeModel)barcodeModel;
            SegmentRenderer dataSegmentRenderer = new SegmentRenderer(_thinBlockWidth, _wideBlockWidth, _blockHeight);

            double quietZone = _thinBlockWidth * _quietZoneSize;
            // Text above uses y 0, because the downward shift of the bars is applied when drawing.
            double yPosition = (textPosition == PositionPoint.BottomMiddle || textPosition == PositionPoint.AutoText ? textOffset * _thinBlockWidth + _blockHeight : 0);

            IList<RectangleF> result = new AList<RectangleF>();
            RectangleF quietZoneArea = new RectangleF(0, (float)yPosition, (float)quietZone, (float)textHeight);
            result.AddItem(quietZoneArea);

            // The walk groups neighbouring segments of the same type into one run. Example: guard,
            // data, data, guard, data, guard gives runs G, DD, G, D, G. The areas are then the
            // left quiet zone, DD, D and the right quiet zone.
            double xPosition = quietZone;
            Segment[] segments = linearBarcodeModel.GetSegments().ToArray();
            for (int i = 0; i < segments.Length; i++)
            {
                Segment segment = segments[i];

                // Search last element of type
                int index = i;
                while (index + 1 < segments.Length && segment.GetSegmentType() == segments[index + 1].GetSegmentType())
                {
                    index++;
                }
                // Measure available space
                double width = 0;
                for (int j = i; j <= index; j++)
                {
                    width += dataSegmentRenderer.Measure(segments[j]).Width;
                }
                if (segment.GetSegmentType() == SegmentType.Data)
                {
                    result.AddItem(new RectangleF((float)xPosition, (float)yPosition, (float)width, (float)textHeight));
                }
                // Every run moves x, guard runs included, so each data area starts past the guards
                // before it. Setting i to the run's last index makes the loop resume at the next
                // run.
                xPosition += width;

                // continue
                i = index;
            }

            // The right quiet zone copies the left one's y, width and height, and only moves to
            // where the walk ended.
            RectangleF quietZoneArea2 = new RectangleF(quietZoneArea.Location, quietZoneArea.Size);
            quietZoneArea2.X = (float)xPosition;
            result.AddItem(quietZoneArea2);

            RectangleF[] resultArray = new RectangleF[result.Count];
            Sharpen.Collections.ToArray(result, resultArray);
            return resultArray;
        }
    }
}

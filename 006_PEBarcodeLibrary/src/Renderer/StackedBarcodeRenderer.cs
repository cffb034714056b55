/*
 * Draws and measures stacked barcodes whose model holds one start segment, then RowCount rows of
 * RowLength data segments, then one end segment. Each row is drawn as start, data, end, and the
 * next row moves down one block height. PDF417 also gets an outline and a line at the top of each
 * row's data. Sizes and the drawing offset add a quiet zone of QuietZoneSize thin blocks on every
 * side, vertically as well as horizontally.
 */
using System.Drawing;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Renderers;
using PE.BarcodeLibrary.Stacked;
using PE.Renderers;
using PE.BarcodeLibrary;
using CymeNia.UDF;
using CymeNia.Common.ExtensionMethods;

namespace PE.BarcodeLibrary.Renderer
{
    public class StackedBarcodeRenderer : SegmentRenderer, IBarcodeRenderer
    {
        public StackedBarcodeRenderer(double blockWidth, double blockHeight, int quietZoneSize): 
            base(blockWidth, blockWidth, blockHeight)
        {
            QuietZoneSize = quietZoneSize;
        }

        public PointF CalculatePosition()
        {
            // Both offsets use the thin block width: 3 zone blocks of width 2 give (6, 6).
            return new PointF((float)(GetThinBlockWidth() * QuietZoneSize), (float)(GetThinBlockWidth() * QuietZoneSize));
        }

        public SizeF MeasureSize(BarcodeModel barcodeModel)
        {
            SizeF size = MeasureBarcodeWithoutQuiteZones(barcodeModel as StackedBarcodeModel);
            size.Width += (float)(QuietZoneSize * GetThinBlockWidth() * 2);
            size.Height += (float)(QuietZoneSize * GetThinBlockWidth() * 2);
            return size;
        }

        public void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel)
        {
            StackedBarcodeModel model = barcodeModel as StackedBarcodeModel;
            double currentY = 0;

            // The same first and last segments open and close every row.
            Segment start = model.Segments[0];
            Segment end = model.Segments[model.Segments.Count -1];

            Pen drawSeparatorPen = new Pen(brush as SolidColorBrush, GetThinBlockWidth() );

            if (model.BarcodeType == BarcodeType.PDF417 )
            {
                drawingContext.DrawRectangle(Brushes.Transparent, drawSeparatorPen, MeasureBarcodeWithoutQuiteZones(model).CreateFromSize());
            }


            for (int line = 0; line< model.RowCount; line++)
            {
                double currentX = 0;
                DrawSegment(drawingContext, brush, pen, start, ref currentX, ref currentY);
                var lineStart = currentX;

                for (int i = 0; i < model.RowLength; i++)
                {
                    // The +1 skips the start segment, so with rows 4 segments long, row 1 uses
                    // segments 5 to 8.
                    Segment segment = model.Segments[line * model.RowLength + i + 1];
                    DrawSegment(drawingContext, brush, pen, segment, ref currentX, ref currentY);
                }

                if (model.BarcodeType == BarcodeType.PDF417)
                {
                    // The line sits at the row's top y, drawn before currentY moves down. It runs
                    // from the end of the start segment to the end of the data.
                    drawingContext.DrawLine(drawSeparatorPen, new PointF((float) lineStart, (float) currentY),
                                            new PointF((float) currentX, (float) currentY));
                }

                DrawSegment(drawingContext, brush, pen, end, ref currentX, ref currentY);

                currentY += GetBlockHeight();
            }
        }

        public int QuietZoneSize
        {
            get;
            set;
        }

        private SizeF MeasureBarcodeWithoutQuiteZones(StackedBarcodeModel model)
        {
            Segment start = model.Segments[0];
            Segment end = model.Segments[model.Segments.Count - 1];

            // Width comes from the start, the end and the first row's segments, so every row is
            // taken to match the first. Height is the start segment's height times RowCount.
            SizeF size = Measure(start);
            size.Width += Measure(end).Width;
            for (int i = 0; i < model.RowLength; i++)
                size.Width += Measure(model.Segments[ i + 1]).Width;
            size.Height *= model.RowCount;
            return size;
        }
    }
}

/*
 * Draws a two-dimensional matrix code as one filled block per set cell. It measures the code with
 * a quiet zone of QuietZoneSize blocks on all four sides. CalculatePosition offsets both axes by
 * that quiet zone, and Draw starts at 0, so callers translate first.
 */
using System.Drawing;

using CymeNia.Common;

using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Renderers;
using PE.Renderers;

namespace PE.BarcodeLibrary.Renderers
{
    public class MatrixBarcodeRenderer : IBarcodeRenderer
    {
        public MatrixBarcodeRenderer(double blockWidth, double blockHeight, int quietZoneSize)
        {
            BlockWidth = blockWidth;
            BlockHeight = blockHeight;
            QuietZoneSize = quietZoneSize;
        }

        public double BlockWidth { get; set; }

        public double BlockHeight { get; set; }

        public double QuietZoneSize { get; set; }

        public PointF CalculatePosition()
        {
            return new PointF((float)(BlockWidth * QuietZoneSize), (float)(BlockHeight * QuietZoneSize));
        }

        /// <summary>
        /// Each side is the cell count plus two quiet zones, times the block size. Example: 20 by
        /// 20 cells, quiet zone 2 and 3-unit blocks give (20 + 4) × 3 = 72 on each side.
        /// </summary>
        public SizeF MeasureSize(BarcodeModel barcodeModel)
        {
            MatrixBarcodeModel matrixBarcodeModel = (MatrixBarcodeModel)barcodeModel;

            return new SizeF((float)((matrixBarcodeModel.Width + QuietZoneSize * 2) * BlockWidth),
                             (float)((matrixBarcodeModel.Height + QuietZoneSize * 2) * BlockHeight));
        }

        public void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel)
        {
            MatrixBarcodeModel matrixBarcodeModel = (MatrixBarcodeModel)barcodeModel;

            double yPosition = 0;

            // DataMatrix is read row by row: each list entry is a row along y and each array index
            // is a column along x. Rows are walked by their own lengths, so they may differ.
            for (int i = 0; i < matrixBarcodeModel.DataMatrix.Count; i++)
            {
                double xPosition = 0;
                for (int j = 0; j < matrixBarcodeModel.DataMatrix[i].Length; j++)
                {
                    if (matrixBarcodeModel.DataMatrix[i][j])
                    {
                        drawingContext.DrawRectangle(brush, pen, new RectangleF((float)xPosition,
                                                                                (float)yPosition,
                                                                                (float)BlockWidth,
                                                                                (float)BlockHeight));
                    }
                    xPosition += BlockWidth;
                }
                yPosition += BlockHeight;
            }
        }
    }
}

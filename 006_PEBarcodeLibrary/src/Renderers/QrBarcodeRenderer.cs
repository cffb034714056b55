/*
 * Draws a QR code from the model's pixel grid as one square of side Density per set pixel, with no
 * quiet zone and its origin at 0, 0.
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
    class QrBarcodeRenderer : IBarcodeRenderer
    {
        public PointF CalculatePosition()
        {
            return new PointF(0, 0);
        }

        public SizeF MeasureSize(BarcodeModel barcodeModel)
        {
            QrBarcodeModel qrBarcodeModel = (QrBarcodeModel)barcodeModel;
            // Size is the grid's dimensions times the density. Example: 25 by 25 pixels at density
            // 4 give 100 by 100.
            return new SizeF((float)(qrBarcodeModel.Pixels.GetLength(0) * qrBarcodeModel.Density),
                (float)(qrBarcodeModel.Pixels.GetLength(1) * qrBarcodeModel.Density));
        }

        public void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel)
        {
            QrBarcodeModel qrBarcodeModel = (QrBarcodeModel)barcodeModel;
            double density = qrBarcodeModel.Density;

            for (int i = 0; i < qrBarcodeModel.Pixels.GetLength(0); i++)
            {
                for (int j = 0; j < qrBarcodeModel.Pixels.GetLength(1); j++)
                {
                    // The first index runs along x and the second along y.
                    if (qrBarcodeModel.Pixels[i, j])
                        drawingContext.DrawRectangle(brush, pen, new RectangleF((float)(i * density), (float)(j * density), (float)density, (float)density));
                }
            }
        }
    }
}

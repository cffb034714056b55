/*
 * Declares a renderer that draws a barcode with room left for its text, at a given offset, height
 * and position, and measures the rectangles that room takes.
 */
using System.Drawing;


using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;
using PE.Renderers;
using PE.BarcodeLibrary.Encoders.Linear;

namespace PE.BarcodeLibrary.Renderers.Interfaces
{
    public interface ISupportSpaceForText : IBarcodeRenderer
    {
        void DrawWithSpaceForText(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition);
        RectangleF[] MeasureSpaceForText(BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition);
    }
}

using System.Drawing;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.Renderers;

namespace PE.BarcodeLibrary.Renderers
{
    /// <summary>
    /// The IBarcodeRenderer common interface for the different barcode renderers
    /// defining the CalculatePosition, MeasureSize and Draw methods
    /// </summary>
    public interface IBarcodeRenderer
    {
        /// <summary>
        /// Returns the point where drawing starts; it takes no arguments, so it depends on renderer
        /// state.
        /// </summary>
        PointF CalculatePosition();

        /// <summary>
        /// Measures the size a barcode model needs before it is drawn.
        /// </summary>
        SizeF MeasureSize(BarcodeModel barcodeModel);

        void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel);
    }
}

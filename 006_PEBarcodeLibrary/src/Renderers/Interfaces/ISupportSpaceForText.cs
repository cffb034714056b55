using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;
using System.Drawing;
using PE.Renderers;

namespace PE.BarcodeLibrary.Renderers.Interfaces
{
	/// <summary>
	/// Defines the additional functionality needed by a barcode 
	/// renderer if it supports a BarcodeModel with embeded data.
	/// </summary>
	public interface ISupportSpaceForText: IBarcodeRenderer
	{
		/// <summary>
		/// Draws the barcode and leaves a gap for the text at the given offset, height and
		/// position.
		/// </summary>
		void DrawWithSpaceForText(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition);

		/// <summary>
		/// Returns the rectangles reserved for text, so callers can place text without drawing the
		/// barcode.
		/// </summary>
		RectangleF[] MeasureSpaceForText(BarcodeModel barcodeModel, double textOffset, double textHeight, PositionPoint textPosition);
	}
}

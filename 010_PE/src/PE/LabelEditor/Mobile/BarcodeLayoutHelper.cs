/*
 * Resizes a barcode entity to the bounds that a shared, lazily created renderer calculates for it.
 * For template barcodes anchored at the top middle, it then moves the position so the horizontal
 * centre stays where it was before the resize.
 */
using PE.BarcodeLibrary.Phase2Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile;

public static class BarcodeLayoutHelper {
    private static CommonBarcodeRenderer _barCodeRenderer;

    public static void AdjustBarcode(BarcodeEntity barCodeEntity) {
        _barCodeRenderer ??= new CommonBarcodeRenderer();
        // The centre is taken from the old position and size before Width and Height are
        // overwritten. Taken afterwards, the recentring below would use the new width and shift
        // nothing.
        var center = new RectangleF(barCodeEntity.Position, new SizeF((float) barCodeEntity.Width, (float) barCodeEntity.Height)).GetCenter();
        var newBounds = _barCodeRenderer.CalculateBounds(barCodeEntity);
        barCodeEntity.Width = newBounds.Size.Width;
        barCodeEntity.Height = newBounds.Size.Height;
        if (barCodeEntity.IsTemplate) {
            if (barCodeEntity.RotationAnchor == PositionPoint.TopMiddle) {
                barCodeEntity.Position = new PointF((float) (center.X - barCodeEntity.Width / 2), barCodeEntity.Position.Y);
            }
        }
    }
}

/*
 * Contract for a barcode renderer. It covers settings for whether height includes Hr and for
 * minimum bar height, and drawing an entity with colour, opacity, DrawMode and optional overrides.
 * It also covers bounds calculation, validity checks and building prefixed values for encoding.
 */
using PE.UDF.Enumerations;
using CymeNia.UDF;
using System.Drawing;

namespace PE.Renderers;

public interface ICommonBarcodeRenderer
{
    bool IsHeightIncludesHr();
    void SetHeightIncludesHr(bool heightIncludesHr);
    double GetMinimumBarHeight();
    void SetMinimumBarHeight(double minimumBarHeight);
    void Render(EntityBase labelEntity, DrawingContext drawingContext, PointF location, Color foreColor, double opacity, DrawMode drawMode, IRenderOverrides renderOverrides = null);
    RectangleF CalculateBounds(EntityBase labelEntity);
    BarcodeStatus IsBarcodeValid(EntityBase labelEntity);
    void UpdateBarcodeModel(BarcodeEntity barcodeObject);
    string GetPrefixedBarcodeValueForEncoding(BarcodeEntity barcodeObject, string barcodeValue);
    string AddPrefix(string dataString, string stringToAdd);
    bool ValidateInput(BarcodeType barcodeType, string input);
}

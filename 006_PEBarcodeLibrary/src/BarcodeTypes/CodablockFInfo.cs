/*
 * Codablock F settings: shows height, density, rows and columns, and sets height and density
 * defaults over those from the base constructor.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;

    internal sealed class CodablockFInfo : BarcodeTypeInfo
    {
        public CodablockFInfo() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            RowsProperty.IsVisible = true;
            ColumnsProperty.IsVisible = true;
        }
    }
}

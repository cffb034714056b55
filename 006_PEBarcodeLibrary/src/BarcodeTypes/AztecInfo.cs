/*
 * Sets Aztec defaults on the property objects inherited from BarcodeTypeInfo. The base constructor
 * runs first, so each assignment here replaces the value it gave.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.ComponentModel;
    using System.Xml.Serialization;

    public class AztecInfo : BarcodeTypeInfo
    {
        public AztecInfo() : base()
        {
            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            XYRatioProperty.DefaultValue = 1;
            HRLocationProperty.DefaultValue = PositionPoint.None;
            RatioProperty.DefaultValue = 2;
        }
    }
}

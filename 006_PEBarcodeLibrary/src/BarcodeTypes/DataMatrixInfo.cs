/*
 * Data Matrix settings: density and shape are shown, while human-readable location and error
 * correction are hidden but still given options and defaults.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal class DataMatrixInfo : BarcodeTypeInfo
    {
        public DataMatrixInfo() : base()
        {
            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            // The XY ratio default of 1 is set without changing its visibility here.
            XYRatioProperty.DefaultValue = 1;
            HRLocationProperty.Options = new List<object>
            {
                PositionPoint.None,
                PositionPoint.TopMiddle,
                PositionPoint.TopLeft,
                PositionPoint.TopRight,
                PositionPoint.BottomMiddle,
                PositionPoint.BottomLeft,
                PositionPoint.BottomRight
            };
            // No human-readable text by default, and the location selector is hidden, so the user
            // is not offered the seven positions listed above.
            HRLocationProperty.DefaultValue = PositionPoint.None;
            HRLocationProperty.IsVisible = false;
            // Error correction is hidden and defaults to ECC200, the last of the six listed
            // levels.
            DataMatrixErrorCorrectionProperty.IsVisible = false;
            DataMatrixErrorCorrectionProperty.DefaultValue = 	DmxErrorCorrection.ECC200;
            DataMatrixErrorCorrectionProperty.Options = new List<object>()
            {
                DmxErrorCorrection.ECC000,
                DmxErrorCorrection.ECC050,
                DmxErrorCorrection.ECC080,
                DmxErrorCorrection.ECC100,
                DmxErrorCorrection.ECC140,
                DmxErrorCorrection.ECC200
            };

            // Shape is user-selectable among Square, Rectangular and Auto, starting at Square.
            DataMatrixShapeProperty.IsVisible = true;
            DataMatrixShapeProperty.DefaultValue = DmxShape.Square;
            DataMatrixShapeProperty.Options = new List<object>
            {
                DmxShape.Square,
                DmxShape.Rectangular,
                DmxShape.Auto
            };
        }
    }
}

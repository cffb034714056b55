namespace PE.BarcodeLibrary.BarcodeTypes
{
    using PE.BarcodeLibrary.BarcodeTypeValues;
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal class DataMatrixInfo : BarcodeTypeInfo
    {
        public DataMatrixInfo() : base()
        {
            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            XYRatioProperty.DefaultValue = 1;
            // Location options are listed, but the default is None and the selector is hidden, so
            // no text is shown by default.
            HRLocationProperty.Options = new List<object>
            {
                PositionPoint.None,
                PositionPoint.Above,
                PositionPoint.Above | PositionPoint.Left,
                PositionPoint.Above | PositionPoint.Right,
                PositionPoint.Below,
                PositionPoint.Below | PositionPoint.Left,
                PositionPoint.Below | PositionPoint.Right
            };
            HRLocationProperty.DefaultValue = PositionPoint.None;
            HRLocationProperty.IsVisible = false;
            // Error correction is fixed at Ecc200 and hidden from selection.
            DataMatrixErrorCorrectionProperty.IsVisible = false;
            DataMatrixErrorCorrectionProperty.DefaultValue = 	DmxErrorCorrection.Ecc200;
            DataMatrixErrorCorrectionProperty.Options = new List<object>()
            {
                DmxErrorCorrection.Ecc000,
                DmxErrorCorrection.Ecc050,
                DmxErrorCorrection.Ecc080,
                DmxErrorCorrection.Ecc100,
                DmxErrorCorrection.Ecc140,
                DmxErrorCorrection.Ecc200
            };

            DataMatrixShapeProperty.IsVisible = true;
            // Any lets the encoder choose between square and rectangular shapes.
            DataMatrixShapeProperty.DefaultValue = DmxShape.Square;
            DataMatrixShapeProperty.Options = new List<object>
            {
                DmxShape.Square,
                DmxShape.Rectangle,
                DmxShape.Any
            };
        }
    }
}

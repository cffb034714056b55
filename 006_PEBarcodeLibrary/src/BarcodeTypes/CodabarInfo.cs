namespace PE.BarcodeLibrary.BarcodeTypes
{
    using PE.BarcodeLibrary.BarcodeTypeValues;
    using CymeNia.UDF;
    using System.Collections.Generic;


    internal sealed class CodabarInfo : BarcodeTypeInfo
    {
        public CodabarInfo() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            // Text can be placed above or below, optionally aligned left or right, or left out
            // with None.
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
            HRLocationProperty.DefaultValue = PositionPoint.Below | PositionPoint.Right;
            HRLocationProperty.IsVisible = true;

            CheckDigitAlgorithmProperty.IsVisible = false;
            // Codabar offers only NoCheckDigit, and the selector is hidden.
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.NoCheckDigit };
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.NoCheckDigit;

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 2.5;
            // The 2.5 default is one of the listed options.
            RatioProperty.Options = new List<object> { 2.25, 2.5, 3 };
        }
    }
}

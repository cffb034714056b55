/*
 * Interleaved 2 of 5 settings: height, density, human-readable location, ratio and check digit are
 * all made visible, with defaults set after the base constructor.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal class Interleaved2of5Info : BarcodeTypeInfo
    {
        public Interleaved2of5Info() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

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
            HRLocationProperty.DefaultValue = PositionPoint.BottomRight;
            HRLocationProperty.IsVisible = true;

            // Ratio offers seven values, mixing boxed int 2 and 3 with doubles, and defaults to 3.
            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 3;
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };

            // Check digit is optional: None by default, with MOD10 as the only alternative.
            CheckDigitAlgorithmProperty.IsVisible = true;
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.None;
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD10 };
        }
    }
}

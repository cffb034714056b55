/*
 * Sets the property defaults and choices offered for a Code 11 barcode: its height, density, where
 * the human-readable text goes, which check digit algorithm is used and the ratio of wide to
 * narrow elements.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;


    internal sealed class Code11Info : BarcodeTypeInfo
    {
        public Code11Info() : base()
        {
            // Each property gets its Code 11 default and is set visible.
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
            // The text defaults to bottom right, one of the seven placements listed above.
            HRLocationProperty.DefaultValue = PositionPoint.BottomRight;
            HRLocationProperty.IsVisible = true;

            CheckDigitAlgorithmProperty.IsVisible = true;
            // MOD11 is the check character C, and K as well past 10 characters; BIMOD11 is C and K
            // whatever the length. The drawer's switch takes the first after None.
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD11, CheckDigitAlgorithm.BIMOD11 };
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.MOD11;

            RatioProperty.IsVisible = true;
            // The default of 3 is one of the seven ratio options below.
            RatioProperty.DefaultValue = 3;
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

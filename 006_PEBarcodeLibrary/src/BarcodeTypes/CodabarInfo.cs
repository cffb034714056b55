/*
 * Customizes the inherited barcode property set for Codabar by overriding defaults, visibility and
 * allowed options after the base constructor has initialized them.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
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

            // Seven allowed positions for the human-readable text; the BottomRight default set
            // below is one of them.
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

            // Check digit is fixed: None is the sole option and the default, and the selector is
            // hidden.
            CheckDigitAlgorithmProperty.IsVisible = false;
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.None };
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.None;

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 2.5;
            RatioProperty.Options = new List<object> { 2.25, 2.5, 3 };
        }
    }
}

/*
 * Configures Code 39 Full ASCII with the same height, density and text-location defaults as plain
 * Code 39, and exposes check digit and ratio choices.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    using System.Xml.Serialization;

    internal class Code39FullASCIIInfo : BarcodeTypeInfo
    {
        public Code39FullASCIIInfo() : base()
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

            CheckDigitAlgorithmProperty.IsVisible = true;
            // Offers None and MOD43 but sets no default here, unlike Code39Info, which defaults to
            // MOD43. The check-digit default is therefore whatever the base class assigned.
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD43 };

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 3;
            // Seven ratio choices, listed unsorted; the default 3 is in the list.
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

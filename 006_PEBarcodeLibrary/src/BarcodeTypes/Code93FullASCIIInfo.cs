/*
 * Code 93 Full ASCII settings: height, density and human-readable location are shown with
 * defaults. A ratio default and options are set while the ratio stays hidden.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal class Code93FullASCIIInfo : BarcodeTypeInfo
    {
        public Code93FullASCIIInfo() : base()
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

            // Ratio is hidden from the user, yet its default 3 and option list are still assigned,
            // so the value remains defined.
            RatioProperty.IsVisible = false;
            RatioProperty.DefaultValue = 3;
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

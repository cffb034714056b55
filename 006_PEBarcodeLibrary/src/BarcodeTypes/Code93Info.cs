/*
 * Gives Code 93 the same defaults as Code93FullASCIIInfo: visible height, density and text
 * location with a BottomRight default, and a hidden ratio defaulting to 3.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    public class Code93Info : BarcodeTypeInfo
    {
        public Code93Info() : base()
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

            // Hidden ratio: the default 3 applies without the user being offered the seven options
            // listed below.
            RatioProperty.IsVisible = false;
            RatioProperty.DefaultValue = 3;
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

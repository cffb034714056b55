namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;


    /// <summary>
    /// The Dutch post's KIX code.
    /// </summary>
    internal sealed class KixInfo : BarcodeTypeInfo
    {
        public KixInfo() : base()
        {
            // A full bar of about 5 mm.
            HeightProperty.DefaultValue = 0.2;
            HeightProperty.IsVisible = true;

            // Bars and gaps of 0.022 in, about 23 bars to the inch.
            DensityProperty.DefaultValue = 0.022;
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
        }
    }
}

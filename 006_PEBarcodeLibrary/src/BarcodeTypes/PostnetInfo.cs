/*
 * Configures the Postnet barcode type in its constructor, setting a default height of 0.125, a
 * quarter of the 0.5 used by the ITF-14, MSI and UPC/EAN types.
 */
using PE.BarcodeLibrary;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class PostnetInfo : BarcodeTypeInfo
    {
        public PostnetInfo()
        {
            HeightProperty.DefaultValue = 0.125;
            HeightProperty.IsVisible = true;

            // Density 0.02 is wider than the 0.013 default used by the ITF-14, MSI, PDF417 and
            // UPC/EAN types.
            DensityProperty.DefaultValue = 0.02; // 20 mils
            DensityProperty.IsVisible = true;

            HRLocationProperty.Options = new List<object>()
            {
                PositionPoint.TopMiddle,
                PositionPoint.BottomMiddle,
                PositionPoint.TopLeft,
                PositionPoint.BottomLeft,
                PositionPoint.TopRight,
                PositionPoint.BottomRight,
                PositionPoint.None
            };
            HRLocationProperty.DefaultValue = PositionPoint.BottomRight;
            HRLocationProperty.IsVisible = true;
        }
    }
}

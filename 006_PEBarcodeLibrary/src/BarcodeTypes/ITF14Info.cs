/*
 * Configures the ITF-14 barcode type by setting default values, visibility and allowed option
 * lists on property descriptors inherited from BarcodeTypeInfo; all setup happens in the
 * constructor.
 */
using PE.BarcodeLibrary;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class ITF14Info : BarcodeTypeInfo
    {
        public ITF14Info()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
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

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 3;
            // Options mix boxed int and double values, so the int default 3 matches the int entry
            // 3 under object.Equals, not a double 3.0.
            RatioProperty.Options = new List<object>() 
            { 
                2,
                2.5,
                3,
                2.33,
                2.67,
                2.25,
                2.75
            };

            BearerBarsProperty.IsVisible = true;
            // Only the two bearer styles are offered; Bearer.None is left out and no default is
            // set here.
            BearerBarsProperty.Options = new List<object>
            {
                Bearer.BearerBars,
                Bearer.BearerBox
            };
        }
    }
}

/*
 * Configures the PDF417 barcode type in its constructor by setting defaults, visibility and option
 * lists on inherited property descriptors; MicroPDF417Info derives from it and overrides one
 * default.
 */
using PE.BarcodeLibrary;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class PDF417Info : BarcodeTypeInfo
    {
        public PDF417Info()
        {
            DensityProperty.DefaultValue = 0.013; // 13 mils
            DensityProperty.IsVisible = true;

            XYRatioProperty.IsVisible = true;
            // XY ratio is chosen from whole numbers 1 to 10, default 3.
            XYRatioProperty.Options = new List<object>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            XYRatioProperty.DefaultValue = 3;

            PDFSecurityProperty.IsVisible = true;
            // Security levels 0 through 8 are offered, with level 2 as default.
            PDFSecurityProperty.Options = new List<object>() { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
            PDFSecurityProperty.DefaultValue = 2;

            // Rows and columns are shown but get no default or option list here.
            RowsProperty.IsVisible = true;
            ColumnsProperty.IsVisible = true;

            TruncatedProperty.IsVisible = true;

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

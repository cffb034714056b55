/*
 * Configures the UPC/EAN barcode type in its constructor, setting defaults, visibility and option
 * lists on inherited property descriptors.
 */
using PE.BarcodeLibrary;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class UPCEANInfo : BarcodeTypeInfo
    {
        public UPCEANInfo()
        {
            // Height and density match the ITF-14 and MSI defaults.
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013; // 13 mils
            DensityProperty.IsVisible = true;

            // Beyond the seven positions the ITF-14, MSI, PDF417 and Postnet types offer, AutoText
            // and AutoTextTop are added here, and AutoText becomes the default.
            HRLocationProperty.Options = new List<object>()
            {
                PositionPoint.TopMiddle,
                PositionPoint.BottomMiddle,
                PositionPoint.TopLeft,
                PositionPoint.BottomLeft,
                PositionPoint.TopRight,
                PositionPoint.BottomRight,
                PositionPoint.None,
                PositionPoint.AutoText,
                PositionPoint.AutoTextTop                
            };
            HRLocationProperty.DefaultValue = PositionPoint.AutoText;
            HRLocationProperty.IsVisible = true;
        }
    }
}

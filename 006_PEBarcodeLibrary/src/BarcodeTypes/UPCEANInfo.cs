using Barcodes.Properties;
using PE.BarcodeLibrary;
using PE.BarcodeLibrary.PropertyModels;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    /// <summary>
    /// UPC/EAN adds two text positions that only this type offers.
    /// </summary>
    internal class UPCEANInfo : BarcodeTypeInfo
    {
        public UPCEANInfo()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013; // 13 mils
            DensityProperty.IsVisible = true;

            HRLocationProperty.Options = new List<object>()
            {
                PositionPoint.Above,
                PositionPoint.Below,
                PositionPoint.Abover,
                PositionPoint.Belowr,
                PositionPoint.MpAbover,
                PositionPoint.MpBelowr,
                PositionPoint.None,
                PositionPoint.UpcNumberSystem,
                PositionPoint.UpcLeft                
            };
            // The default is UpcNumberSystem, one of the positions unique to this list.
            HRLocationProperty.DefaultValue = PositionPoint.UpcNumberSystem;
            HRLocationProperty.IsVisible = true;
        }
    }
}

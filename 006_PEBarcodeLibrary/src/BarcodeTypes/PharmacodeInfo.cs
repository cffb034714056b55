/*
 * Sets the pharmacode's defaults for the barcode editor. A height of 0.5 and a density of 0.02 are
 * both shown to the user. The human-readable text can be placed at one of six positions or hidden,
 * and sits at the bottom right by default.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;


    internal sealed class PharmacodeInfo : BarcodeTypeInfo
    {
        public PharmacodeInfo() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            // A narrow bar of 0.5 mm; the spaces and wide bars are two and three of it.
            DensityProperty.DefaultValue = 0.02;
            DensityProperty.IsVisible = true;

            // These are the choices offered for the human-readable text; None hides it.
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

/*
 * Sets a 0.001 density default and a TopMiddle text default, leaving text location visibility and
 * options untouched.
 */
using PE.BarcodeLibrary;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    public class QRInfo : BarcodeTypeInfo
    {
        public QRInfo() : base()
        {
            DensityProperty.DefaultValue = 0.001;
            DensityProperty.IsVisible = true;
            HRLocationProperty.DefaultValue = PositionPoint.TopMiddle;

        }
    }
}

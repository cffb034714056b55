namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    /// <summary>
    /// GS1 DataBar Omnidirectional and GS1 DataBar Expanded: the check characters are part of the
    /// symbology, so no check digit option is shown.
    /// </summary>
    internal sealed class GS1DatabarInfo : BarcodeTypeInfo
    {
        public GS1DatabarInfo() : base()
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
            // GS1 prints the element strings centred below the symbol.
            HRLocationProperty.DefaultValue = PositionPoint.BottomMiddle;
            HRLocationProperty.IsVisible = true;
        }
    }
}

/*
 * Sets Code 128 defaults for height, density and human-readable text position, overriding the
 * values the base constructor gave the inherited properties.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal sealed class Code128Info : BarcodeTypeInfo
    {
        public Code128Info() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            // Restricts the text location to these seven positions; the BottomRight default set
            // next is among them.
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

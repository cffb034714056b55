/*
 * Configures the MSI barcode type in its constructor, setting defaults, visibility and option
 * lists on inherited property descriptors, including which check digit algorithms may be chosen.
 */
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class MSIInfo : BarcodeTypeInfo
    {
        public MSIInfo()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            // Seven human-readable positions including None; BottomRight, the default, is in the
            // list.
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

            CheckDigitAlgorithmProperty.IsVisible = true;
            // Four algorithm choices, with None among them; the default MOD10IBM set below is one
            // of the listed options.
            CheckDigitAlgorithmProperty.Options = new List<object>()
            {
                CheckDigitAlgorithm.None,
                CheckDigitAlgorithm.MOD10IBM,
                CheckDigitAlgorithm.MOD11IBM,
                CheckDigitAlgorithm.BIMOD10IBM
            };
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.MOD10IBM;
        }
    }
}

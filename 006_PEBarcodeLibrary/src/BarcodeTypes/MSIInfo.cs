using Barcodes.Properties;
using PE.BarcodeLibrary.PropertyModels;
using CymeNia.UDF;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    /// <summary>
    /// Configures MSI properties, including the check digit choices offered for this symbology.
    /// </summary>
    internal class MSIInfo : BarcodeTypeInfo
    {
        public MSIInfo()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            HRLocationProperty.Options = new List<object>()
            {
                PositionPoint.Above,
                PositionPoint.Below,
                PositionPoint.Abover,
                PositionPoint.Belowr,
                PositionPoint.MpAbover,
                PositionPoint.MpBelowr,
                PositionPoint.None
            };
            HRLocationProperty.DefaultValue = PositionPoint.MpBelowr;
            HRLocationProperty.IsVisible = true;

            // Only these four algorithms are offered; MODULO10 is the default and must stay in the
            // list to remain selectable.
            CheckDigitAlgorithmProperty.IsVisible = true;
            CheckDigitAlgorithmProperty.Options = new List<object>()
            {
                CheckDigitAlgorithm.None,
                CheckDigitAlgorithm.MODULO10,
                CheckDigitAlgorithm.MOD10NONE,
                CheckDigitAlgorithm.MODULO10_DOUBLE
            };
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.MODULO10;
        }
    }
}

/*
 * Code 39 property defaults: height, density, human-readable position, check digit and ratio are
 * all made visible, with values that override those the base constructor set.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;


    internal sealed class Code39Info : BarcodeTypeInfo
    {
        public Code39Info() : base()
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
            HRLocationProperty.DefaultValue = PositionPoint.BottomRight;
            HRLocationProperty.IsVisible = true;

            CheckDigitAlgorithmProperty.IsVisible = true;
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD43 };
            // MOD43 is the default here, while Code39FullASCIIInfo leaves the check-digit default
            // unset.
            CheckDigitAlgorithmProperty.DefaultValue = CheckDigitAlgorithm.MOD43;

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 3;
            // The integer literals 2 and 3 are boxed as int and the rest as double, so the list
            // holds entries of both runtime types.
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

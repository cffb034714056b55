namespace PE.BarcodeLibrary.BarcodeTypes
{
    using PE.BarcodeLibrary.BarcodeTypeValues;
    using CymeNia.UDF;
    using System.Collections.Generic;

    using System.Xml.Serialization;

    internal class Code39FullASCIIInfo : BarcodeTypeInfo
    {
        public Code39FullASCIIInfo() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            HRLocationProperty.Options = new List<object>
            {
                PositionPoint.None,
                PositionPoint.Above,
                PositionPoint.Above | PositionPoint.Left,
                PositionPoint.Above | PositionPoint.Right,
                PositionPoint.Below,
                PositionPoint.Below | PositionPoint.Left,
                PositionPoint.Below | PositionPoint.Right
            };
            HRLocationProperty.DefaultValue = PositionPoint.Below | PositionPoint.Right;
            HRLocationProperty.IsVisible = true;

            // Mod43 can be chosen, but no check digit default is set here, unlike Code39Info.
            CheckDigitAlgorithmProperty.IsVisible = true;
            CheckDigitAlgorithmProperty.Options = new List<object> { CheckDigitAlgorithm.NoCheckDigit, CheckDigitAlgorithm.Mod43 };

            RatioProperty.IsVisible = true;
            RatioProperty.DefaultValue = 3;
            // The 3 default is in the list. Its options are not in ascending order.
            RatioProperty.Options = new List<object> { 2, 2.5, 3, 2.33, 2.67, 2.25, 2.75 };
        }
    }
}

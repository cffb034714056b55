namespace PE.BarcodeLibrary.BarcodeTypes
{
    using PE.BarcodeLibrary.BarcodeTypeValues;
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
        }
    }
}

namespace PE.BarcodeLibrary.BarcodeTypes
{
    using PE.BarcodeLibrary.BarcodeTypeValues;
    using CymeNia.UDF;
    using System.Collections.Generic;

    internal class GS1128Info : BarcodeTypeInfo
    {
        public GS1128Info() : base()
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

            GS1128TemplateProperty.IsVisible = true;
            // In these templates '*' appears to stand for a data character and "C" for a check
            // character. The default must be one of the listed options.
            GS1128TemplateProperty.DefaultValue = "(**) * ** ***** ********* C";
            GS1128TemplateProperty.Options = new List<object>() { "(***) *****", "(**) * ** ***** ********* C", "(**) * ***** ******* C" };
        }
    }
}

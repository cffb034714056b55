/*
 * GS1-128 defaults: height, density and human-readable location are set as in the other linear
 * types, plus a visible template property with three choices.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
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
                PositionPoint.TopMiddle,
                PositionPoint.TopLeft,
                PositionPoint.TopRight,
                PositionPoint.BottomMiddle,
                PositionPoint.BottomLeft,
                PositionPoint.BottomRight
            };
            HRLocationProperty.DefaultValue = PositionPoint.BottomRight;
            HRLocationProperty.IsVisible = true;

            GS1128TemplateProperty.IsVisible = true;
            // The default is the second of the three option strings below. The strings are kept
            // exactly as written, including their spaces and asterisks.
            GS1128TemplateProperty.DefaultValue = "(**) * ** ***** ********* C";
            GS1128TemplateProperty.Options = new List<object>() { "(***) *****", "(**) * ** ***** ********* C", "(**) * ***** ******* C" };
        }
    }
}

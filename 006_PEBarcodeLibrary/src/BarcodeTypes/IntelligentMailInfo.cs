/*
 * Intelligent Mail settings: only height, density and human-readable location are changed here,
 * each made visible with a default overriding the base constructor.
 */
namespace PE.BarcodeLibrary.BarcodeTypes
{
    using CymeNia.UDF;
    using System.Collections.Generic;

    using System.Xml.Serialization;

    internal class IntelligentMailInfo : BarcodeTypeInfo
    {
        public IntelligentMailInfo() : base()
        {
            HeightProperty.DefaultValue = 0.5;
            HeightProperty.IsVisible = true;

            DensityProperty.DefaultValue = 0.013;
            DensityProperty.IsVisible = true;

            // Same seven text positions as the other linear types, with BottomRight chosen as the
            // default below.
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

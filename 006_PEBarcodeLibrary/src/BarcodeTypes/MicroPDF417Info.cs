/*
 * Inherits PDF417 settings, changing only the XY ratio default to 1.
 */
using PE.BarcodeLibrary;

namespace PE.BarcodeLibrary.BarcodeTypes
{
    internal class MicroPDF417Info : PDF417Info
    {
        public MicroPDF417Info()
        {
            XYRatioProperty.DefaultValue = 1;
        }
    }
}

/*
 * Plain data holder for part details read from a printer; PiclBmpBasePrinter fills its public
 * fields, and BiDiData keeps the raw record they came from.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PE.PrinterServices
{
    public class BiDiPartInfo
    {
        public string PartName;
        public string YNumber;
        public Color LabelColor;
        public IEnumerable<Color> RibbonColors;
        public string RibbonPartNumber;
        public string FirmwareVersion;
        public object BiDiData;

        public BiDiPartInfo()
        {
        }
    }
}

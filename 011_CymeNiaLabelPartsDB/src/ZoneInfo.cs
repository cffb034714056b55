using System;
using System.Drawing;

namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// A printable zone of a part as it lies on the label in the editor, in inches. ZoneID is the
    /// part zone's Id, or Guid.Empty for the whole printable area of a part without zones.
    /// </summary>
    public class ZoneInfo
    {
        public Guid ZoneID { get; set; }

        public RectangleF Bounds { get; set; }
    }
}

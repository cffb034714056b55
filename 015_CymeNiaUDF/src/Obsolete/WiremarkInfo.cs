using System;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// The wiremark state of one zone as older files kept it.
    /// </summary>
    public class WiremarkInfo
    {
        public Guid ZoneId { get; set; }

        public int LineNumberOfLastOriginalText { get; set; }
    }
}

using System;

namespace CymeNia.LabelPartsDB
{
    [Flags]
    public enum ZoneType
    {
        /// <summary>
        /// Printable is 0, so a flag test for it always succeeds.
        /// </summary>
        Printable = 0,
        Nonprintable = 1
    };
}

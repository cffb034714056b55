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
        Nonprintable = 1,
        /// <summary>
        /// A zone the user laid out on a custom part.
        /// </summary>
        UserDefined = 2
    };
}

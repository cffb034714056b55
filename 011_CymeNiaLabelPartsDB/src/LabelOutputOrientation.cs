/*
 * Lists the two orientations a label can be printed in.
 */
using System;

namespace CymeNia.LabelPartsDB
{
    [Flags]
    public enum LabelOutputOrientation
    {
        Portrait,
        Landscape
    };
}

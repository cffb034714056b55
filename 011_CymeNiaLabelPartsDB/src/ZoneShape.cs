/*
 * Names the outline a zone takes: rectangle, circle or rounded rectangle.
 */
using System;

namespace CymeNia.LabelPartsDB
{
    [Flags]
    public enum ZoneShape
    {
        Rectangle = 0,
        Circle = 1,
        RoundedRectangle = 2
    };
}

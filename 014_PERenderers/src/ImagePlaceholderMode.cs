/*
 * Combinable flags for drawing an image placeholder; Empty sets none.
 */
using System;

namespace PE.Renderers;

[Flags]
public enum ImagePlaceholderMode
{
    Empty = 0,
    DrawX = 1,
    DrawImage = 2,
    DrawHintText = 4
}

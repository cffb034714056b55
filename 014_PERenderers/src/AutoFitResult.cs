/*
 * Bit flags describing what an autofit pass changed; results are combined with OR.
 */
using System;

namespace PE.Renderers;

[Flags]
public enum AutoFitResult
{
    NoChange = 0,
    FontSizeReduced = 1,
    FontSizeIncreased = 2,
    MinimumFontSizeReached = 4,
    OriginalFontSizeReached = 8,
    ChangedLocationX = 0x10,
    ChangedLocationY = 0x20
}

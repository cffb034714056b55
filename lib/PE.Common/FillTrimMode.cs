namespace PE.Common;

/// <summary>
/// How a colour panel's fill span is cut back when it ends next to another colour: not at all, or to
/// the few bytes at its right end (trimmed on the left side) or at its left end (trimmed on the right
/// side).
/// </summary>
public enum FillTrimMode
{
    None = 0,
    TrimOnLeftSide = 1,
    TrimOnRightSide = 2
}

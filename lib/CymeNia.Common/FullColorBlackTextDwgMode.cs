namespace CymeNia.Common;

/// <summary>
/// How black text is drawn on a full colour label: both, only the black text, or all but the black
/// text (the printer lays black text in a pass of its own).
/// </summary>
[Serializable]
public enum FullColorBlackTextDwgMode
{
    /// <summary>
    /// NotSet means no black-text mode has been chosen.
    /// </summary>
    NotSet = 0,
    DrawOnlyBlack = 1,
    ExcludeOnlyBlack = 2
}

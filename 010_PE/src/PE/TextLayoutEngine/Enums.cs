//Common/TextLayout/Enums.cs
namespace PE.TextLayoutEngine
{
    /// <summary>
    /// Numbering starts at 1, so default(CharType), which is 0, matches no named member.
    /// </summary>
    public enum CharType
    {
        LatinLetter = 1,
        AsianLetter = 2,
        Space = 3,
        None = 4
    }

    public enum FormattedParagraphState
    {
        NotLaidOut,
        LaidOut
    }
}

namespace CymeNia.Common.Framework.ExtensionMethods;

/// <summary>
/// One piece of a text split by <see cref="TextEmojiExtensions.SplitStringIntoTextAndEmojiData"/>:
/// a single character of plain text, or one whole emoji (which may take several UTF-16 code units).
/// </summary>
public class TextData
{
    public TextData(string text, bool isEmoji)
    {
        Text = text;
        IsEmoji = isEmoji;
    }

    public string Text { get; }

    public bool IsEmoji { get; }
}

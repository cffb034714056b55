using System.Globalization;

namespace CymeNia.Common.Framework.ExtensionMethods;

public static class TextEmojiExtensions
{
    private const char VariationSelector16 = '\uFE0F';
    private const char ZeroWidthJoiner = '\u200D';

    /// <summary>
    /// Splits a text into its user-visible characters (text elements), marking each one that is an
    /// emoji. Every piece of plain text is one character, so the pieces can be measured, drawn or
    /// stacked one by one. With <paramref name="includeLineBreaks"/> false, carriage returns and
    /// line feeds are left out.
    /// </summary>
    public static IEnumerable<TextData> SplitStringIntoTextAndEmojiData(this string text, bool includeLineBreaks)
    {
        if (string.IsNullOrEmpty(text))
            yield break;

        TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(text);
        while (elements.MoveNext())
        {
            string element = elements.GetTextElement();
            if (!includeLineBreaks && (element == "\r" || element == "\n" || element == "\r\n"))
                continue;

            yield return new TextData(element, IsEmoji(element));
        }
    }

    private static bool IsEmoji(string element)
    {
        foreach (char c in element)
        {
            if (char.IsSurrogate(c) || c == VariationSelector16 || c == ZeroWidthJoiner)
                return true;
            // Miscellaneous symbols and dingbats.
            if (c >= '\u2600' && c <= '\u27BF')
                return true;
        }

        return false;
    }
}

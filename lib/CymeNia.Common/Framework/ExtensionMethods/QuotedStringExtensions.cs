namespace CymeNia.Common.Framework.ExtensionMethods;

public static class QuotedStringExtensions
{
    /// <summary>
    /// The text in double quotes, as Android gives Wi-Fi network names; text already quoted is left as it is.
    /// </summary>
    public static string AsQuotedString(this string text)
    {
        if (text == null)
            return null;
        if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            return text;
        return "\"" + text + "\"";
    }
}

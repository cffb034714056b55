namespace CymeNia.Common.ExtensionMethods;

public static class StringExtensions
{
    /// <summary>
    /// A usable text: not null and not empty.
    /// </summary>
    public static bool IsValid(this string value)
    {
        return !string.IsNullOrEmpty(value);
    }
}

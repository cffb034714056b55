/*
 * Converts between placeholders of the form {StringResource key} and the resource strings they
 * stand for in a given culture. Localize turns a placeholder into its resource text. DeLocalize
 * finds the key whose text equals a string and wraps that key back into a placeholder. If a lookup
 * throws, the input comes back unchanged.
 */
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace Pipemarkers.Common
{
    public static class LocalizeResourcesHelper
    {
        private const string StringResource = "StringResource";
        private const string StartStringResource = "{" + StringResource;
        private const string ClosingStringResource = "}";

        public static string Localize(string content, ResourceManager resourceManager, CultureInfo culture)
        {
            // Matches any pair of braces with no closing brace between them, whatever the text
            // inside.
            Regex placeHolderRegex = new Regex(@"{[^}]*}", RegexOptions.Multiline | RegexOptions.Compiled);
            MatchCollection matches = placeHolderRegex.Matches(content);
            // Only the first placeholder is used, and the result is the resource text alone, not
            // the content with that placeholder replaced. Example: '{StringResource Water}' gives
            // the key 'Water' once the prefix, the brace and the spaces are removed.
            if (matches.Count > 0)
            {
                Match firstMatch = matches[0];
                var key = firstMatch.Value.Replace(StartStringResource, string.Empty).Replace(ClosingStringResource, string.Empty).Trim();
                try
                {
                    // A key with no entry yields an empty string, not the placeholder.
                    return resourceManager.GetString(key, culture) ?? string.Empty;
                }
                catch
                {
                    return content;
                }
            }
            return content;
        }

        public static string DeLocalize(string content, ResourceManager resourceManager, CultureInfo culture)
        {
            try
            {
                // Searches the culture's resource set, falling back to parent cultures, and takes
                // the first entry whose text equals content. If several entries share that text,
                // the key returned depends on the set's enumeration order.
                var resource = resourceManager
                                .GetResourceSet(culture, true, true)
                                .OfType<System.Collections.DictionaryEntry>()
                                .FirstOrDefault(e => e.Value.ToString() == content);

                // A default DictionaryEntry has a null key, which here means no text matched.
                if (resource.Key == null)
                    return content;

                var placeHolder = resource.Key.ToString();
                var replacementKey = GetReplacementKey(placeHolder);

                return replacementKey;
            }
            catch 
            {
                return content;
            }
        }

        /// <summary>
        /// Builds the form that Localize parses: the key 'Water' becomes '{StringResource Water}'.
        /// </summary>
        private static string GetReplacementKey(string placeHolder)
        {
            return StartStringResource + " " + placeHolder + ClosingStringResource;
        }
    }
}

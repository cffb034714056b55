/*
 * Maps a culture key to that language's name written in the language itself. The key is lowercased
 * and matched against a fixed set of tags, some full (such as "de-de") and some bare language
 * codes ("ar", "es", "fr", "ms", "pt"). Any other key falls back to the .NET culture built from
 * the key's first two characters, whose native name is passed through UpperFirst.
 */
using System.Globalization;
using BelneNor.ExtensionMethods;

namespace BelneNor.Helpers
{
	public static class CultureHelper
	{
        /// <summary>
        /// The result is the language's own name for itself, not a translation into another
        /// language, so the same key always yields the same text whatever the current UI culture.
        /// </summary>
        public static string GetName(string cultureKey)
        {
            // Each switch branch assigns this, so the initial null is overwritten before any
            // return.
            string retVal = null;
            
            // The key must not be null. Lowering makes matching case-insensitive, so "DE-DE" hits
            // the "de-de" case; the lowering uses the current culture's casing rules.
            switch(cultureKey.ToLower())
            {
                case "af-za":
                    retVal = "Afrikaans";
                    break;
                case "ar":
                    retVal = "العربية";
                    break;
                case "bg-bg":
                    retVal = "Български";
                    break;
                case "en-us":
                    retVal = "English";
                    break;
                case "cs-cz":
                    retVal = "Čeština";
                    break;
                case "da-dk":
                    retVal = "Dansk";
                    break;
                case "de-de":
                    retVal = "Deutsch";
                    break;
                case "et-ee":
                    retVal = "Eesti";
                    break;
				// Bare codes match only the exact key: "es-mx" lowers to "es-mx", misses this case
				// and goes to the default branch, which then cuts it to "es".
				case "es":
					retVal = "Español";
                    break;
                case "fi-fi":
                    retVal = "Suomi";
                    break;
                case "fr":
					retVal = "Français";
                    break;
                case "he-il":
                    retVal = "עברית";
                    break;
                case "hi-in":
                    retVal = "हिन्दी";
                    break;
                case "hr-hr":
                    retVal = "Hrvatski";
                    break;
                case "hu-hu":
                    retVal = "Magyar";
                    break;
                case "id-id":
                    retVal = "Bahasa Indonesia";
                    break;
                case "it-it":
                    retVal = "Italiano";
                    break;
                case "ja-jp":
                    retVal = "日本語";
                    break;
                case "ko-kr":
                    retVal = "한국어";
                    break;
                case "lt-lt":
                    retVal = "Lietuvių";
                    break;
                case "lv-lv":
                    retVal = "Latviešu";
                    break;
                case "ms":
                    retVal = "Bahasa Malaysia";
                    break;
                case "nb-no":
                    retVal = "Norsk";
                    break;
                case "nl-nl":
                    retVal = "Nederlands";
                    break;
                case "pl-pl":
                    retVal = "Polski";
                    break;
                case "pt":
					retVal = "Português";
                    break;
                case "ro-ro":
                    retVal = "Română";
                    break;
                case "ru-ru":
                    retVal = "Русский";
                    break;
                case "sk-sk":
                    retVal = "Slovenčina";
                    break;
                case "sl-si":
                    retVal = "Slovenščina";
                    break;
                case "sv-se":
                    retVal = "Svenska";
                    break;
                case "th-th":
                    retVal = "ไทย";
                    break;
                case "tr-tr":
                    retVal = "Türkçe";
                    break;
                case "vi-vn":
                    retVal = "Tiếng Việt";
                    break;
                // Both Chinese tags are listed because the default branch's two-character cut
                // would turn each into "zh" and give them the same name.
                case "zh-cn":
                    retVal = "中文(简体)";
                    break;
                case "zh-tw":
                    retVal = "中文(繁体)";
                    break;
                default:
                    // Takes the first two characters as the language code, so "en-gb" becomes
                    // "en". A key shorter than two characters makes Substring throw
                    // ArgumentOutOfRangeException.
                    retVal = new CultureInfo(cultureKey.Substring(0, 2)).NativeName.UpperFirst();
                    break;
            }

            return retVal;
        }
	}
}

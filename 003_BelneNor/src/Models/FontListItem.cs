/*
 * Describes a font entry in a settings list, with MAUI attributes, family, name and the localized
 * texts shown for a font that is missing.
 */
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls;

namespace BelneNor.Models
{
    public class FontListItem : SettingsListItem
    {
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public string FontName { get; set; }

        public string SubstituteText => "SubstituteText".Localize();

        public string SubstitutedFontName { get; set; }

        /// <summary>
        /// The localized not-installed text is always appended to Title, whatever the font's state.
        /// </summary>
        public string FontNameAndStatus
        {
            get
            {
                return Title + " " + "NotInstalled".Localize();
            }
        }

    }
}

/*
 * Builds the fixed set of languages the application offers, as a list that fills itself when it is
 * constructed. The constructor reads Common.IsELMLite once and adds either a three-language set or
 * a 35-language set. Each entry pairs a culture code with a display name from
 * CultureHelper.GetName and with a separate code for the parts database. Because the class is
 * itself a List<LanguageViewModel>, callers use the new instance directly and can still add or
 * remove entries afterwards.
 */
using BelneNor.Helpers;
using BelneNor.ViewModels;

namespace BelneNor.Data
{
    /// <summary>
    /// Derives from List rather than wrapping one, so every list operation is available on it, and
    /// the contents are what the constructor added until a caller changes them.
    /// </summary>
    public class LanguageData : List<LanguageViewModel>
    {
        /// <summary>
        /// The flag is read here, so an instance keeps the set chosen at construction even if
        /// Common.IsELMLite changes later; build a new LanguageData to pick up a new value. Each
        /// construction calls CultureHelper.GetName once per entry, so 3 or 35 times.
        /// </summary>
        public LanguageData()
        {
            // The reduced set is en-US, es and fr. Each of these appears in the full set with the
            // same culture and database codes, so the reduced set is a subset of the full one.
            if (Common.IsELMLite)
            {
                // Entries keep their insertion order, so en-US is at index 0 in both branches, and
                // code that takes the first item gets English either way.
                AddRange(new List<LanguageViewModel>
                {
                    new()
                    {
                        // CultureCode and PartsDatabaseCultureCode are kept separate because the
                        // two kinds of code follow no single rule. For example, en-US becomes
                        // en-us here, while es below becomes es-es, which adds a region.
                        CultureCode = "en-US",
                        Name = CultureHelper.GetName("en-US"),
                        PartsDatabaseCultureCode = "en-us"
                    },
                    new()
                    {
                        CultureCode = "es",
                        Name = CultureHelper.GetName("es"),
                        PartsDatabaseCultureCode = "es-es"
                    },
                    new()
                    {
                        CultureCode = "fr",
                        Name = CultureHelper.GetName("fr"),
                        PartsDatabaseCultureCode = "fr-fr"
                    }
                });
                // Without this return the full set below would also be added, giving 38 entries,
                // with en-US, es and fr each appearing twice.
                return;
            }
            // The full set has 35 entries, and each database code is written out rather than
            // computed. Most regioned cultures drop to the language part (de-DE to de, cs-CZ to
            // cs). A few keep a lowercased region (id-ID to id-id, zh-CN to zh-cn, he-IL to
            // he-il). nb-NO maps to no, and hi-IN is kept exactly as written, with its upper-case
            // region. A new language therefore needs its database code set explicitly rather than
            // derived from its culture code.
            AddRange(new List<LanguageViewModel>
            {
                new()
                {
                    // Culture codes here mix neutral forms (es, fr, pt, ar, ms) with
                    // region-specific forms (de-DE, zh-TW). Anything that looks an entry up by
                    // CultureCode must use the same form, because an exact string match on es-ES
                    // would not find the es entry.
                    CultureCode = "en-US",
                    Name = CultureHelper.GetName("en-US"),
                    PartsDatabaseCultureCode = "en-us"
                },
                new()
                {
                    CultureCode = "ms",
                    Name = CultureHelper.GetName("ms"),
                    PartsDatabaseCultureCode = "ms-my"
                },
                new()
                {
                    CultureCode = "id-ID",
                    Name = CultureHelper.GetName("id-ID"),
                    PartsDatabaseCultureCode = "id-id"
                },
                new()
                {
                    CultureCode = "cs-CZ",
                    Name = CultureHelper.GetName("cs-CZ"),
                    PartsDatabaseCultureCode = "cs"
                },
                new()
                {
                    CultureCode = "da-DK",
                    Name = CultureHelper.GetName("da-DK"),
                    PartsDatabaseCultureCode = "da"
                },
                new()
                {
                    CultureCode = "de-DE",
                    Name = CultureHelper.GetName("de-DE"),
                    PartsDatabaseCultureCode = "de"
                },
                new()
                {
                    CultureCode = "et-EE",
                    Name = CultureHelper.GetName("et-EE"),
                    PartsDatabaseCultureCode = "et"
                },
                new()
                {
                    CultureCode = "es",
                    Name = CultureHelper.GetName("es"),
                    PartsDatabaseCultureCode = "es-es"
                },
                new()
                {
                    CultureCode = "fr",
                    Name = CultureHelper.GetName("fr"),
                    PartsDatabaseCultureCode = "fr-fr"
                },
                new()
                {
                    CultureCode = "hr-HR",
                    Name = CultureHelper.GetName("hr-HR"),
                    PartsDatabaseCultureCode = "hr"
                },
                new()
                {
                    CultureCode = "it-IT",
                    Name = CultureHelper.GetName("it-IT"),
                    PartsDatabaseCultureCode = "it"
                },
                new()
                {
                    CultureCode = "lt-LT",
                    Name = CultureHelper.GetName("lt-LT"),
                    PartsDatabaseCultureCode = "lt"
                },
                new()
                {
                    CultureCode = "lv-LV",
                    Name = CultureHelper.GetName("lv-LV"),
                    PartsDatabaseCultureCode = "lv"
                },
                new()
                {
                    CultureCode = "hu-HU",
                    Name = CultureHelper.GetName("hu-HU"),
                    PartsDatabaseCultureCode = "hu"
                },
                new()
                {
                    CultureCode = "nl-NL",
                    Name = CultureHelper.GetName("nl-NL"),
                    PartsDatabaseCultureCode = "nl"
                },
                new()
                {
                    CultureCode = "nb-NO",
                    Name = CultureHelper.GetName("nb-NO"),
                    PartsDatabaseCultureCode = "no"
                },
                new()
                {
                    CultureCode = "pl-PL",
                    Name = CultureHelper.GetName("pl-PL"),
                    PartsDatabaseCultureCode = "pl"
                },
                new()
                {
                    CultureCode = "pt",
                    Name = CultureHelper.GetName("pt"),
                    PartsDatabaseCultureCode = "pt-pt"
                },
                new()
                {
                    CultureCode = "ro-RO",
                    Name = CultureHelper.GetName("ro-RO"),
                    PartsDatabaseCultureCode = "ro"
                },
                new()
                {
                    CultureCode = "sk-SK",
                    Name = CultureHelper.GetName("sk-SK"),
                    PartsDatabaseCultureCode = "sk"
                },
                new()
                {
                    CultureCode = "sl-SI",
                    Name = CultureHelper.GetName("sl-SI"),
                    PartsDatabaseCultureCode = "sl"
                },
                new()
                {
                    CultureCode = "fi-FI",
                    Name = CultureHelper.GetName("fi-FI"),
                    PartsDatabaseCultureCode = "fi"
                },
                new()
                {
                    CultureCode = "sv-SE",
                    Name = CultureHelper.GetName("sv-SE"),
                    PartsDatabaseCultureCode = "sv"
                },
                new()
                {
                    CultureCode = "vi-VN",
                    Name = CultureHelper.GetName("vi-VN"),
                    PartsDatabaseCultureCode = "vi"
                },
                new()
                {
                    CultureCode = "tr-TR",
                    Name = CultureHelper.GetName("tr-TR"),
                    PartsDatabaseCultureCode = "tr"
                },
                new()
                {
                    CultureCode = "bg-BG",
                    Name = CultureHelper.GetName("bg-BG"),
                    PartsDatabaseCultureCode = "bg"
                },
                new()
                {
                    CultureCode = "ru-RU",
                    Name = CultureHelper.GetName("ru-RU"),
                    PartsDatabaseCultureCode = "ru"
                },
                new()
                {
                    CultureCode = "ko-KR",
                    Name = CultureHelper.GetName("ko-KR"),
                    PartsDatabaseCultureCode = "ko"
                },
                new()
                {
                    CultureCode = "zh-CN",
                    Name = CultureHelper.GetName("zh-CN"),
                    PartsDatabaseCultureCode = "zh-cn"
                },
                new()
                {
                    CultureCode = "zh-TW",
                    Name = CultureHelper.GetName("zh-TW"),
                    PartsDatabaseCultureCode = "zh-tw"
                },
                new()
                {
                    CultureCode = "th-TH",
                    Name = CultureHelper.GetName("th-TH"),
                    PartsDatabaseCultureCode = "th-th"
                },
                new()
                {
                    CultureCode = "ja-JP",
                    Name = CultureHelper.GetName("ja-JP"),
                    PartsDatabaseCultureCode = "ja"
                },
                new()
                {
                    CultureCode = "he-IL",
                    Name = CultureHelper.GetName("he-IL"),
                    PartsDatabaseCultureCode = "he-il"
                },
                new()
                {
                    CultureCode = "ar",
                    Name = CultureHelper.GetName("ar"),
                    PartsDatabaseCultureCode = "ar"
                },
                new()
                {
                    CultureCode = "hi-IN",
                    Name = CultureHelper.GetName("hi-IN"),
                    PartsDatabaseCultureCode = "hi-IN"
                }
            });
        }
    }
}

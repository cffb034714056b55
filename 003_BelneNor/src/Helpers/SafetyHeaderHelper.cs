/*
 * Supplies two fixed lookup tables that map culture codes to SVG file names: one for graphic
 * safety headers, keyed by header kind and culture, and one for a header placeholder, keyed by
 * culture alone. Each table is built the first time its method is called and stored in a static
 * field. Later calls hand back that same stored list without rebuilding it. The two methods share
 * no state and can be called in any order. Both tables use the same 28 culture strings, listed in
 * the same order, so a culture present in one table is present in the other.
 */
using System.Collections.Generic;
using BelneNor.Models;

namespace BelneNor.Helpers
{
    /// <summary>
    /// Static holder with no instances. Its only state is the two cached list fields, each filled
    /// by its own accessor. Nothing in the class ever sets a field back to null or replaces a
    /// filled list, so once a table is built it stays in place for the life of the process. Callers
    /// get data only through the two public methods. Adding a culture means adding an entry to
    /// every header block and to the placeholder list, to keep both tables covering the same
    /// cultures.
    /// </summary>
    public static class SafetyHeaderHelper
    {
        /// <summary>
        /// Cache for the graphic header table. It stays null until the first call to
        /// MasterListOfAllPossibleGraphicHeadersInAllCultures. That call assigns a list of 252
        /// entries: 9 header kinds times 28 cultures. The field is declared as IEnumerable, but the
        /// object stored in it is a List, and that same object is handed to every caller.
        /// </summary>
        private static IEnumerable<SafetyHeaderData> _graphicSafetyHeaders;
        /// <summary>
        /// Cache for the placeholder table. It stays null until the first call to
        /// HeaderPlaceholdersInAllCultures. That call assigns a list of 28 entries, one per
        /// culture. As with the header cache, the stored object is a List exposed as IEnumerable,
        /// and every caller receives that same object.
        /// </summary>
        private static IEnumerable<SafetyHeaderPlaceholderData> _headerPlaceholders;

        /// <summary>
        /// Returns every pairing of header kind and culture with the image file that depicts it.
        /// Each pair appears exactly once, so filtering on both SafetyHeader and Culture yields at
        /// most one entry. For example, DangerOsha with "de-DE" gives "GE002.svg", and WarningAnsi
        /// with "zh-TW" gives "zhTW008.svg". A culture string missing from the table, such as
        /// "fr-CA", yields nothing if it is matched by exact equality, because French is stored
        /// only as the neutral "fr". The method takes no arguments and never returns null.
        /// </summary>
        public static IEnumerable<SafetyHeaderData> MasterListOfAllPossibleGraphicHeadersInAllCultures()
        {
            // Builds the table only while the cache is still empty. This keeps the 252 object
            // creations off every call after the first. Removing the check would rebuild the list
            // on each call. That rebuild would also put a new instance in the field, so callers
            // that compare or hold the returned reference would see a different object each time.
            if (_graphicSafetyHeaders == null)
            {
                // Entries are grouped in blocks of 28, one block per header kind, in this order:
                // CautionAnsi, CautionOsha, DangerAnsi, DangerOsha, NoticeAnsi, NoticeOsha,
                // SafetyFirst, WarningAnsi, WarningOsha. Within a block every file name ends in
                // the same three-digit suffix and differs only by a culture prefix. For example,
                // every CautionAnsi file ends in "012" and every DangerOsha file ends in "002".
                // "af-ZA" and "en-US" map to the identical file in every block, for instance
                // "SA012.svg" for CautionAnsi. Four cultures are stored as neutral codes without a
                // region: "ar", "es", "fr" and "pt".
                _graphicSafetyHeaders = new List<SafetyHeaderData>
                {
                    new SafetyHeaderData { SafetyHeader=SafetyHeader.CautionAnsi, Culture = "af-ZA", HeaderImageFile = "SA012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "ar", HeaderImageFile = "AR012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "en-US", HeaderImageFile = "SA012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "bg-BG", HeaderImageFile = "BG012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "cs-CZ", HeaderImageFile = "CZ012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "da-DK", HeaderImageFile = "DA012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "de-DE", HeaderImageFile = "GE012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "es", HeaderImageFile = "SC012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "et-EE", HeaderImageFile = "ET012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "fi-FI", HeaderImageFile = "FI012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "fr", HeaderImageFile = "SB012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "he-IL", HeaderImageFile = "HE012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "hi-IN", HeaderImageFile = "IN012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "hr-HR", HeaderImageFile = "CR012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "hu-HU", HeaderImageFile = "HU012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "it-IT", HeaderImageFile = "IT012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "ko-KR", HeaderImageFile = "KO012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "nb-NO", HeaderImageFile = "NO012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "nl-NL", HeaderImageFile = "DU012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "pl-PL", HeaderImageFile = "PL012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "pt", HeaderImageFile = "PO012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "ro-RO", HeaderImageFile = "RO012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "ru-RU", HeaderImageFile = "RU012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "sk-SK", HeaderImageFile = "SK012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "sl-SI", HeaderImageFile = "SL012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "sv-SE", HeaderImageFile = "SW012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "tr-TR", HeaderImageFile = "TK012.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionAnsi, Culture = "zh-TW", HeaderImageFile = "zhTW012.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "af-ZA", HeaderImageFile = "SA010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "ar", HeaderImageFile = "AR010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "en-US", HeaderImageFile = "SA010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "bg-BG", HeaderImageFile = "BG010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "cs-CZ", HeaderImageFile = "CZ010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "da-DK", HeaderImageFile = "DA010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "de-DE", HeaderImageFile = "GE010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "es", HeaderImageFile = "SC010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "et-EE", HeaderImageFile = "ET010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "fi-FI", HeaderImageFile = "FI010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "fr", HeaderImageFile = "SB010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "he-IL", HeaderImageFile = "HE010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "hi-IN", HeaderImageFile = "IN010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "hr-HR", HeaderImageFile = "CR010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "hu-HU", HeaderImageFile = "HU010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "it-IT", HeaderImageFile = "IT010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "ko-KR", HeaderImageFile = "KO010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "nb-NO", HeaderImageFile = "NO010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "nl-NL", HeaderImageFile = "DU010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "pl-PL", HeaderImageFile = "PL010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "pt", HeaderImageFile = "PO010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "ro-RO", HeaderImageFile = "RO010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "ru-RU", HeaderImageFile = "RU010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "sk-SK", HeaderImageFile = "SK010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "sl-SI", HeaderImageFile = "SL010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "sv-SE", HeaderImageFile = "SW010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "tr-TR", HeaderImageFile = "TK010.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.CautionOsha, Culture = "zh-TW", HeaderImageFile = "zhTW010.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "af-ZA", HeaderImageFile = "SA004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "ar", HeaderImageFile = "AR004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "en-US", HeaderImageFile = "SA004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "bg-BG", HeaderImageFile = "BG004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "cs-CZ", HeaderImageFile = "CZ004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "da-DK", HeaderImageFile = "DA004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "de-DE", HeaderImageFile = "GE004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "es", HeaderImageFile = "SC004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "et-EE", HeaderImageFile = "ET004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "fi-FI", HeaderImageFile = "FI004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "fr", HeaderImageFile = "SB004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "he-IL", HeaderImageFile = "HE004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "hi-IN", HeaderImageFile = "IN004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "hr-HR", HeaderImageFile = "CR004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "hu-HU", HeaderImageFile = "HU004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "it-IT", HeaderImageFile = "IT004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "ko-KR", HeaderImageFile = "KO004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "nb-NO", HeaderImageFile = "NO004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "nl-NL", HeaderImageFile = "DU004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "pl-PL", HeaderImageFile = "PL004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "pt", HeaderImageFile = "PO004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "ro-RO", HeaderImageFile = "RO004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "ru-RU", HeaderImageFile = "RU004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "sk-SK", HeaderImageFile = "SK004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "sl-SI", HeaderImageFile = "SL004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "sv-SE", HeaderImageFile = "SW004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "tr-TR", HeaderImageFile = "TK004.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerAnsi, Culture = "zh-TW", HeaderImageFile = "zhTW004.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "af-ZA", HeaderImageFile = "SA002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "ar", HeaderImageFile = "AR002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "en-US", HeaderImageFile = "SA002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "bg-BG", HeaderImageFile = "BG002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "cs-CZ", HeaderImageFile = "CZ002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "da-DK", HeaderImageFile = "DA002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "de-DE", HeaderImageFile = "GE002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "es", HeaderImageFile = "SC002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "et-EE", HeaderImageFile = "ET002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "fi-FI", HeaderImageFile = "FI002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "fr", HeaderImageFile = "SB002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "he-IL", HeaderImageFile = "HE002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "hi-IN", HeaderImageFile = "IN002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "hr-HR", HeaderImageFile = "CR002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "hu-HU", HeaderImageFile = "HU002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "it-IT", HeaderImageFile = "IT002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "ko-KR", HeaderImageFile = "KO002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "nb-NO", HeaderImageFile = "NO002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "nl-NL", HeaderImageFile = "DU002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "pl-PL", HeaderImageFile = "PL002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "pt", HeaderImageFile = "PO002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "ro-RO", HeaderImageFile = "RO002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "ru-RU", HeaderImageFile = "RU002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "sk-SK", HeaderImageFile = "SK002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "sl-SI", HeaderImageFile = "SL002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "sv-SE", HeaderImageFile = "SW002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "tr-TR", HeaderImageFile = "TK002.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.DangerOsha, Culture = "zh-TW", HeaderImageFile = "zhTW002.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "af-ZA", HeaderImageFile = "SA014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "ar", HeaderImageFile = "AR014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "en-US", HeaderImageFile = "SA014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "bg-BG", HeaderImageFile = "BG014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "cs-CZ", HeaderImageFile = "CZ014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "da-DK", HeaderImageFile = "DA014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "de-DE", HeaderImageFile = "GE014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "es", HeaderImageFile = "SC014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "et-EE", HeaderImageFile = "ET014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "fi-FI", HeaderImageFile = "FI014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "fr", HeaderImageFile = "SB014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "he-IL", HeaderImageFile = "HE014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "hi-IN", HeaderImageFile = "IN014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "hr-HR", HeaderImageFile = "CR014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "hu-HU", HeaderImageFile = "HU014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "it-IT", HeaderImageFile = "IT014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "ko-KR", HeaderImageFile = "KO014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "nb-NO", HeaderImageFile = "NO014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "nl-NL", HeaderImageFile = "DU014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "pl-PL", HeaderImageFile = "PL014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "pt", HeaderImageFile = "PO014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "ro-RO", HeaderImageFile = "RO014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "ru-RU", HeaderImageFile = "RU014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "sk-SK", HeaderImageFile = "SK014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "sl-SI", HeaderImageFile = "SL014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "sv-SE", HeaderImageFile = "SW014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "tr-TR", HeaderImageFile = "TK014.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeAnsi, Culture = "zh-TW", HeaderImageFile = "zhTW014.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "af-ZA", HeaderImageFile = "SA013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "ar", HeaderImageFile = "AR013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "en-US", HeaderImageFile = "SA013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "bg-BG", HeaderImageFile = "BG013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "cs-CZ", HeaderImageFile = "CZ013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "da-DK", HeaderImageFile = "DA013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "de-DE", HeaderImageFile = "GE013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "es", HeaderImageFile = "SC013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "et-EE", HeaderImageFile = "ET013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "fi-FI", HeaderImageFile = "FI013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "fr", HeaderImageFile = "SB013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "he-IL", HeaderImageFile = "HE013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "hi-IN", HeaderImageFile = "IN013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "hr-HR", HeaderImageFile = "CR013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "hu-HU", HeaderImageFile = "HU013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "it-IT", HeaderImageFile = "IT013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "ko-KR", HeaderImageFile = "KO013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "nb-NO", HeaderImageFile = "NO013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "nl-NL", HeaderImageFile = "DU013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "pl-PL", HeaderImageFile = "PL013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "pt", HeaderImageFile = "PO013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "ro-RO", HeaderImageFile = "RO013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "ru-RU", HeaderImageFile = "RU013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "sk-SK", HeaderImageFile = "SK013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "sl-SI", HeaderImageFile = "SL013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "sv-SE", HeaderImageFile = "SW013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "tr-TR", HeaderImageFile = "TK013.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.NoticeOsha, Culture = "zh-TW", HeaderImageFile = "zhTW013.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "af-ZA", HeaderImageFile = "SA015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "ar", HeaderImageFile = "AR015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "en-US", HeaderImageFile = "SA015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "bg-BG", HeaderImageFile = "BG015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "cs-CZ", HeaderImageFile = "CZ015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "da-DK", HeaderImageFile = "DA015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "de-DE", HeaderImageFile = "GE015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "es", HeaderImageFile = "SC015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "et-EE", HeaderImageFile = "ET015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "fi-FI", HeaderImageFile = "FI015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "fr", HeaderImageFile = "SB015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "he-IL", HeaderImageFile = "HE015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "hi-IN", HeaderImageFile = "IN015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "hr-HR", HeaderImageFile = "CR015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "hu-HU", HeaderImageFile = "HU015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "it-IT", HeaderImageFile = "IT015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "ko-KR", HeaderImageFile = "KO015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "nb-NO", HeaderImageFile = "NO015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "nl-NL", HeaderImageFile = "DU015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "pl-PL", HeaderImageFile = "PL015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "pt", HeaderImageFile = "PO015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "ro-RO", HeaderImageFile = "RO015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "ru-RU", HeaderImageFile = "RU015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "sk-SK", HeaderImageFile = "SK015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "sl-SI", HeaderImageFile = "SL015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "sv-SE", HeaderImageFile = "SW015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "tr-TR", HeaderImageFile = "TK015.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.SafetyFirst, Culture = "zh-TW", HeaderImageFile = "zhTW015.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "af-ZA", HeaderImageFile = "SA008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "ar", HeaderImageFile = "AR008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "en-US", HeaderImageFile = "SA008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "bg-BG", HeaderImageFile = "BG008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "cs-CZ", HeaderImageFile = "CZ008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "da-DK", HeaderImageFile = "DA008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "de-DE", HeaderImageFile = "GE008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "es", HeaderImageFile = "SC008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "et-EE", HeaderImageFile = "ET008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "fi-FI", HeaderImageFile = "FI008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "fr", HeaderImageFile = "SB008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "he-IL", HeaderImageFile = "HE008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "hi-IN", HeaderImageFile = "IN008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "hr-HR", HeaderImageFile = "CR008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "hu-HU", HeaderImageFile = "HU008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "it-IT", HeaderImageFile = "IT008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "ko-KR", HeaderImageFile = "KO008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "nb-NO", HeaderImageFile = "NO008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "nl-NL", HeaderImageFile = "DU008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "pl-PL", HeaderImageFile = "PL008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "pt", HeaderImageFile = "PO008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "ro-RO", HeaderImageFile = "RO008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "ru-RU", HeaderImageFile = "RU008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "sk-SK", HeaderImageFile = "SK008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "sl-SI", HeaderImageFile = "SL008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "sv-SE", HeaderImageFile = "SW008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "tr-TR", HeaderImageFile = "TK008.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningAnsi, Culture = "zh-TW", HeaderImageFile = "zhTW008.svg"},

                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "af-ZA", HeaderImageFile = "SA006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "ar", HeaderImageFile = "AR006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "en-US", HeaderImageFile = "SA006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "bg-BG", HeaderImageFile = "BG006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "cs-CZ", HeaderImageFile = "CZ006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "da-DK", HeaderImageFile = "DA006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "de-DE", HeaderImageFile = "GE006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "es", HeaderImageFile = "SC006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "et-EE", HeaderImageFile = "ET006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "fi-FI", HeaderImageFile = "FI006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "fr", HeaderImageFile = "SB006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "he-IL", HeaderImageFile = "HE006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "hi-IN", HeaderImageFile = "IN006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "hr-HR", HeaderImageFile = "CR006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "hu-HU", HeaderImageFile = "HU006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "it-IT", HeaderImageFile = "IT006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "ko-KR", HeaderImageFile = "KO006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "nb-NO", HeaderImageFile = "NO006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "nl-NL", HeaderImageFile = "DU006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "pl-PL", HeaderImageFile = "PL006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "pt", HeaderImageFile = "PO006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "ro-RO", HeaderImageFile = "RO006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "ru-RU", HeaderImageFile = "RU006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "sk-SK", HeaderImageFile = "SK006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "sl-SI", HeaderImageFile = "SL006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "sv-SE", HeaderImageFile = "SW006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "tr-TR", HeaderImageFile = "TK006.svg"},
                    new SafetyHeaderData {SafetyHeader=SafetyHeader.WarningOsha, Culture = "zh-TW", HeaderImageFile = "zhTW006.svg"}
                };
            }
            // Returns the cached list. On the first call it is the list just built; on every later
            // call it is that same instance. The list is held as IEnumerable, but a caller that
            // casts it back to List and changes it would change the table that all later callers
            // receive, since no copy is made here.
            return _graphicSafetyHeaders;
        }

        /// <summary>
        /// Returns the placeholder image file for each culture. Unlike the header table, this table
        /// has no SafetyHeader kind, so there is exactly one placeholder per culture. Filtering by
        /// Culture alone yields at most one entry. For example, "de-DE" gives "GE111.svg" and "pt"
        /// gives "PO111.svg". The method takes no arguments and never returns null.
        /// </summary>
        public static IEnumerable<SafetyHeaderPlaceholderData> HeaderPlaceholdersInAllCultures()
        {
            // Builds the placeholder table only while its cache is null, so the 28 objects are
            // created once and reused. This check works independently of the header table's check.
            // Calling one method does not fill or reset the other cache.
            if (_headerPlaceholders == null)
            {
                // Every file name ends in "111". The culture prefixes mostly match those in the
                // header table, with some exceptions. "af-ZA", "en-US" and "hi-IN" all share
                // "EN111.svg" here, whereas in the header table "af-ZA" and "en-US" use the "SA"
                // prefix and "hi-IN" uses "IN". The culture strings, including the neutral "ar",
                // "es", "fr" and "pt", and their order are identical to those in each header
                // block.
                _headerPlaceholders = new List<SafetyHeaderPlaceholderData>
                {
                    new SafetyHeaderPlaceholderData() { Culture = "af-ZA", PlaceholderImageFile = "EN111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "ar", PlaceholderImageFile = "AR111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "en-US", PlaceholderImageFile = "EN111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "bg-BG", PlaceholderImageFile = "BG111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "cs-CZ", PlaceholderImageFile = "CZ111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "da-DK", PlaceholderImageFile = "DA111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "de-DE", PlaceholderImageFile = "GE111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "es", PlaceholderImageFile = "SC111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "et-EE", PlaceholderImageFile = "ET111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "fi-FI", PlaceholderImageFile = "FI111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "fr", PlaceholderImageFile = "SB111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "he-IL", PlaceholderImageFile = "HE111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "hi-IN", PlaceholderImageFile = "EN111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "hr-HR", PlaceholderImageFile = "CR111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "hu-HU", PlaceholderImageFile = "HU111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "it-IT", PlaceholderImageFile = "IT111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "ko-KR", PlaceholderImageFile = "KO111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "nb-NO", PlaceholderImageFile = "NO111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "nl-NL", PlaceholderImageFile = "DU111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "pl-PL", PlaceholderImageFile = "PL111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "pt", PlaceholderImageFile = "PO111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "ro-RO", PlaceholderImageFile = "RO111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "ru-RU", PlaceholderImageFile = "RU111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "sk-SK", PlaceholderImageFile = "SK111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "sl-SI", PlaceholderImageFile = "SL111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "sv-SE", PlaceholderImageFile = "SW111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "tr-TR", PlaceholderImageFile = "TK111.svg"},
                    new SafetyHeaderPlaceholderData() { Culture = "zh-TW", PlaceholderImageFile = "zhTW111.svg"}
                };
            }
            // Returns the cached placeholder list. It is the same instance on every call after the
            // first, with no copy made. Any change a caller makes to the underlying list is
            // therefore seen by every later caller of this method.
            return _headerPlaceholders;
        }
    }
}

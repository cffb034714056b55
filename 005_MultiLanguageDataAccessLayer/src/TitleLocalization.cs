/*
 * Lists the languages for chart titles, and GetTitleForImage matches each member's ToString name
 * against the Localization attribute keys loaded from the title base file.
 */
namespace MultiLanguageDataAccessLayer
{
    /// <summary>
    /// Указывает язык локализации заголовка диаграммы.
    /// </summary>
    public enum TitleLocalization
    {
        /// <summary>
        /// Renaming a member breaks its title lookups, because the member name text itself is the
        /// dictionary key, not its numeric value.
        /// </summary>
        English,
        German,
        French,
        Spanish,
        Danish,
        Italian,
        Dutch,
        Portuguese,
        Finnish,
        Swedish,
        Norwegian,
        Bulgarian,
        Czech,
        Hungarian,
        Polish,
        Romanian,
        Russian,
        Slovak,
        EnglishUni,
        EnUs
    }
}

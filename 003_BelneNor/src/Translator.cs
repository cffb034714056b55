using System.Globalization;
using BelneNor.Resources.Translations;

namespace BelneNor
{
    /// <summary>
    /// Looks the app's texts up by key in the app's string resources (AppResource); a key that has no
    /// text there stands for itself.
    /// </summary>
    public static class Translator
    {
        /// <summary>
        /// Raised after <see cref="SetLanguage"/> has switched the culture, so that views read their texts again.
        /// </summary>
        public static event EventHandler LanguageChangedEvent;

        /// <summary>
        /// The text of <paramref name="key"/> in the current UI culture.
        /// </summary>
        public static string Localize(string key) => Localize(key, CultureInfo.CurrentUICulture);

        /// <summary>
        /// The text of <paramref name="key"/> in the culture named by <paramref name="culture"/> (e.g. "fr" or "de-DE").
        /// </summary>
        public static string Localize(string key, string culture) => Localize(key, new CultureInfo(culture));

        /// <summary>
        /// Makes <paramref name="cultureCode"/> the UI culture of the app (this thread and new ones, and the
        /// translated texts of the views) and tells the listeners.
        /// </summary>
        public static void SetLanguage(string cultureCode)
        {
            var culture = new CultureInfo(cultureCode);
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LocalizationResourceManager.Maui.LocalizationResourceManager.Current.CurrentCulture = culture;

            LanguageChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        private static string Localize(string key, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            return AppResource.ResourceManager.GetString(key, culture) ?? key;
        }
    }
}

// Stand-in for the LocalizationResourceManager.Maui package (not served here), written from its callers.

using System.Globalization;

namespace LocalizationResourceManager.Maui;

/// <summary>
/// Looks up localized strings in the culture that <see cref="CurrentCulture"/> names.
/// </summary>
public interface ILocalizationResourceManager
{
    /// <summary>
    /// Setting it makes every translated text in the UI read its string again.
    /// </summary>
    CultureInfo CurrentCulture { get; set; }

    string this[string text] { get; }
}

// Stand-in for the LocalizationResourceManager.Maui package (not served here), written from its callers.

using System.Resources;

namespace LocalizationResourceManager.Maui;

/// <summary>
/// What the app hands the manager when it registers it.
/// </summary>
public interface ILocalizationSettings
{
    /// <summary>
    /// A .resx ResourceManager to look strings up in, after those added before it.
    /// </summary>
    ILocalizationSettings AddResource(ResourceManager resource);
}

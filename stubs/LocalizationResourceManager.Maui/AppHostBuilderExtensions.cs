// Stand-in for the LocalizationResourceManager.Maui package (not served here), written from its callers.

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace LocalizationResourceManager.Maui;

public static class AppHostBuilderExtensions
{
    /// <summary>
    /// Registers the manager as the app's ILocalizationResourceManager, with the ResourceManagers
    /// that <paramref name="settings"/> hands it.
    /// </summary>
    public static MauiAppBuilder UseLocalizationResourceManager(this MauiAppBuilder builder, Action<ILocalizationSettings> settings)
    {
        settings(LocalizationResourceManager.Current);
        builder.Services.AddSingleton<ILocalizationResourceManager>(LocalizationResourceManager.Current);
        return builder;
    }
}

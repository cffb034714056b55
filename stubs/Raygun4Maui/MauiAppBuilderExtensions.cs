// Stand-in for the Raygun4Maui package (not served here), written from its callers.

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Raygun4Maui;

public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// Sets up the crash reporting client with the settings that <paramref name="options"/> fills in,
    /// and registers the settings and the user provider for the app's services.
    /// </summary>
    public static MauiAppBuilder AddRaygun(this MauiAppBuilder builder, Action<Raygun4MauiSettings> options)
    {
        var settings = new Raygun4MauiSettings();
        options?.Invoke(settings);

        RaygunMauiClient.Current = new RaygunMauiClient();
        builder.Services.AddSingleton(settings);
        builder.Services.AddSingleton<IRaygunMauiUserProvider, RaygunMauiUserProvider>();
        return builder;
    }
}

// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>
    /// Registers the toolkit's services: the popup service that shows popups by their view model.
    /// </summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton<IPopupService>(services => new PopupService(services));
        return builder;
    }
}

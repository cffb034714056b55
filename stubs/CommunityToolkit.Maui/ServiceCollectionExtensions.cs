// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using System.ComponentModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;

namespace CommunityToolkit.Maui;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers a popup and its view model as transient services, and tells the popup service
    /// which popup shows that view model.
    /// </summary>
    public static IServiceCollection AddTransientPopup<TPopupView, TPopupViewModel>(this IServiceCollection services)
        where TPopupView : Popup
        where TPopupViewModel : class, INotifyPropertyChanged
    {
        PopupService.AddPopup(typeof(TPopupViewModel), typeof(TPopupView));
        services.AddTransient<TPopupView>();
        services.AddTransient<TPopupViewModel>();
        return services;
    }
}

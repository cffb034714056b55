// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using System.Collections.Concurrent;
using System.ComponentModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui;

/// <summary>
/// Shows the popup registered for a view model (AddTransientPopup) over the page the user sees.
/// </summary>
sealed class PopupService : IPopupService
{
    static readonly ConcurrentDictionary<Type, Type> _popupForViewModel = new();

    readonly IServiceProvider _services;

    public PopupService(IServiceProvider services)
    {
        _services = services;
    }

    internal static void AddPopup(Type viewModelType, Type popupType)
    {
        _popupForViewModel[viewModelType] = popupType;
    }

    public Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default)
        where TViewModel : INotifyPropertyChanged
    {
        if (!_popupForViewModel.TryGetValue(typeof(TViewModel), out var popupType))
        {
            throw new InvalidOperationException($"No popup is registered for {typeof(TViewModel).FullName}; call AddTransientPopup first.");
        }

        var popup = (Popup)_services.GetRequiredService(popupType);

        // The popup gets its view model in its constructor; that one is handed to the caller.
        if (popup.BindingContext is not TViewModel viewModel)
        {
            throw new InvalidOperationException($"The BindingContext of {popupType.FullName} is not a {typeof(TViewModel).FullName}.");
        }

        onPresenting.Invoke(viewModel);

        var page = Application.Current?.Windows.FirstOrDefault()?.Page
                   ?? throw new InvalidOperationException("There is no page to show the popup on.");

        return page.ShowPopupAsync(popup, token);
    }
}

// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using System.ComponentModel;

namespace CommunityToolkit.Maui.Core;

public interface IPopupService
{
    /// <summary>
    /// Shows the popup registered for <typeparamref name="TViewModel"/>, after
    /// <paramref name="onPresenting"/> has set up its view model; finishes when the popup closes.
    /// </summary>
    Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default)
        where TViewModel : INotifyPropertyChanged;
}

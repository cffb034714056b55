// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
// Here a popup is shown as a modal page that holds it (see PopupPage).
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    static readonly System.Reflection.FieldInfo s_hasAppeared =
        typeof(Page).GetField("_hasAppeared", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;

    PopupPage? _page;
    TaskCompletionSource<object?>? _result;

    /// <summary>
    /// Raised once the popup has gone, however it was closed.
    /// </summary>
    public event EventHandler? Closed;

    /// <summary>
    /// Colour of the popup's background.
    /// </summary>
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    /// <summary>
    /// Whether a tap outside the popup (here: the back button) closes it.
    /// </summary>
    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>
    /// Closes the popup without waiting for it to go.
    /// </summary>
    public void Close(object? result = null)
    {
        _ = CloseAsync(result);
    }

    /// <summary>
    /// Closes the popup; whoever awaits its showing gets <paramref name="result"/>.
    /// </summary>
    public async Task CloseAsync(object? result = null, CancellationToken token = default)
    {
        var page = _page;
        if (page is null)
        {
            return;
        }

        _page = null;
        // A popup closes wherever it is among the window's modal pages, as a phone's dialogs do (a spinner hidden
        // under a message): the pages over it are taken off and put back.
        var window = page.Window ?? Application.Current?.Windows.FirstOrDefault();
        var navigation = window?.Navigation ?? page.Navigation;
        var over = new Stack<Page>();
        while (navigation.ModalStack.Contains(page) && navigation.ModalStack[^1] != page)
        {
            over.Push(await navigation.PopModalAsync(false));
        }
        if (navigation.ModalStack.LastOrDefault() == page)
        {
            await navigation.PopModalAsync(false);
        }
        while (over.Count > 0)
        {
            await PushKeepingPageUnderAppeared(navigation, window, over.Pop());
        }

        page.Content = null;
        _result?.TrySetResult(result);
        Closed?.Invoke(this, EventArgs.Empty);
    }

    internal async Task<object?> Show(Page over, CancellationToken token)
    {
        _result = new TaskCompletionSource<object?>();
        _page = new PopupPage(this);
        using (token.Register(() => _result.TrySetCanceled(token)))
        {
            await PushKeepingPageUnderAppeared(over.Navigation, over.Window ?? Application.Current?.Windows.FirstOrDefault(), _page);
            return await _result.Task;
        }
    }

    /// <summary>
    /// On a phone a popup is a dialog over the page: the page under it neither disappears nor appears again, so it is
    /// kept "appeared" through the modal push (and the pop finds it so).
    /// </summary>
    static async Task PushKeepingPageUnderAppeared(INavigation navigation, Window? window, Page popupPage)
    {
        var under = window?.Navigation.ModalStack.LastOrDefault() ?? window?.Page;
        var appeared = under != null && (bool)s_hasAppeared.GetValue(under)!;
        if (appeared)
            s_hasAppeared.SetValue(under, false);
        await navigation.PushModalAsync(popupPage, false);
        if (appeared)
            s_hasAppeared.SetValue(under, true);
    }
}

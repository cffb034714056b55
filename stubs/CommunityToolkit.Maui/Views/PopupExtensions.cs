// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

public static class PopupExtensions
{
    /// <summary>
    /// Shows the popup over <paramref name="page"/> and returns at once.
    /// </summary>
    public static void ShowPopup<TPopup>(this Page page, TPopup popup) where TPopup : Popup
    {
        _ = popup.Show(page, CancellationToken.None);
    }

    /// <summary>
    /// Shows the popup over <paramref name="page"/>; finishes with the popup's result when it
    /// closes.
    /// </summary>
    internal static Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, CancellationToken token = default) where TPopup : Popup
    {
        return popup.Show(page, token);
    }
}

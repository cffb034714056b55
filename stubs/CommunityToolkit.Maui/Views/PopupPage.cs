// Stand-in for CommunityToolkit.Maui (not served by any registry here).
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

/// <summary>
/// The modal page that holds a popup while it is open.
/// </summary>
sealed class PopupPage : ContentPage
{
    readonly Popup _popup;

    public PopupPage(Popup popup)
    {
        _popup = popup;
        BackgroundColor = popup.Color;
        Content = popup;
    }

    protected override bool OnBackButtonPressed()
    {
        if (_popup.CanBeDismissedByTappingOutsideOfPopup)
        {
            _popup.Close();
        }

        return true;
    }
}

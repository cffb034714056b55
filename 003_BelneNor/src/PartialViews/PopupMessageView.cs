/*
 * Popup bound to the given view model that closes itself when the view model raises
 * ClosePopupEvent.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public class PopupMessageView : Popup
{

    public PopupMessageView(PopupMessageViewModel vm)
    {
        BindingContext = vm;
        vm.ClosePopupEvent += (_, _) => Close();
    }
}

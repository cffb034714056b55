/*
 * Popup view that binds to a spinner view model and gives that model a callback which closes this
 * popup.
 */
using CloudFileProvider.UI.Mobile.ViewModels;
using CommunityToolkit.Maui.Views;

namespace CloudFileProvider.UI.Mobile.Views;

public partial class SpinnerView : Popup
{
    public SpinnerView(SpinnerViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            // This lets SpinnerViewModel.Close dismiss the popup.
            vm.CloseFunc = CloseFunc;
        }

        private async Task CloseFunc()
        {
            await CloseAsync();
        }
}

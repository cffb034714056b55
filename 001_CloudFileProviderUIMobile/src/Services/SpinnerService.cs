/*
 * Keeps a single spinner popup on screen while several operations overlap, by counting nested show
 * requests. ShowSpinner opens the popup the first time and afterwards only raises the count and
 * replaces the text. HideSpinner lowers the count and closes the popup when the last request is
 * released. Show and hide calls are expected to be paired.
 */
using CloudFileProvider.UI.Mobile.ViewModels;
using CommunityToolkit.Maui.Core;

namespace CloudFileProvider.UI.Mobile.Services
{
    public class SpinnerService
    {
        private readonly IPopupService _popupService;
        /// <summary>
        /// Null while no popup is shown; it is set inside the popup's setup callback.
        /// </summary>
        private SpinnerViewModel _popup;
        private readonly object _popupListLock;

        public SpinnerService(IPopupService popupService)
        {
            _popupService = popupService;
            _popupListLock = new object();
        }

        public async Task ShowSpinner(string text)
        {
            if (_popup != null)
            {
                lock (_popupListLock)
                {
                    _popup.Count++;
                    _popup.Text = text;
                }
                return;
            }

            // The view model is captured in the initializer so that later calls can reach it.
            _ = await _popupService.ShowPopupAsync<SpinnerViewModel>(vm =>
            {
                vm.Text = text;
                lock (_popupListLock)
                {
                    _popup = vm;
                }
            });
        }

        public async Task HideSpinner()
        {
            if (_popup == null)
            {
                return;
            }

            // Count starts at 1, so the popup closes only when a hide arrives with the count at
            // one.
            if (_popup.Count > 1)
            {
                _popup.Count--;
                return;
            }

            await _popup.Close();
            // Cleared after closing so that the next ShowSpinner opens a new popup.
            _popup = null;
        }

        public void UpdateText(string text)
        {
            lock (_popupListLock)
            {
                if (_popup != null)
                {
                    _popup.Text = text;
                }
            }
        }
    }
}

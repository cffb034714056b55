/*
 * A popup view model for a Wi-Fi Direct network error. Its Retry and Cancel commands invoke
 * delegates supplied by the caller and do nothing when a delegate is unset.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace BelneNor.ViewModels
{
    public class WifiDirectNetworkErrorViewModel : PopupMessageViewModel
    {
        private ICommand? _retryCommand;
        private ICommand? _cancelCommand;

        public ICommand RetryCommand => _retryCommand ?? (_retryCommand = new Command(() =>
        {
            RetryAction?.Invoke();
        }));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(() =>
        {
            CancelAction?.Invoke();
        }));

        public string? WifiDirectNetworkName { get; set; }

        /// <summary>
        /// The commands read these delegates each time they run, so they can be assigned or
        /// replaced after binding.
        /// </summary>
        public Action? CancelAction { get; set; }
        public Action? RetryAction { get; set; }
    }
}

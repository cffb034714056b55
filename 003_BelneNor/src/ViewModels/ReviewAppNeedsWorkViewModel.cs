/*
 * Drives an in-app feedback popup. The send command checks the message and then the email, stamps
 * the client id, starts the post without awaiting it, and closes the popup. Cancel closes it with
 * false. The view listens to the focus events to move focus to the field that still needs input.
 */
using System;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using Microsoft.Maui.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using CymeNia.Logging;

namespace BelneNor.ViewModels
{
    public class ReviewAppNeedsWorkViewModel : PopupMessageViewModel
    {
        private AzureFunctionsFeedbackDto _feedback = new AzureFunctionsFeedbackDto();

        public event EventHandler<bool> CloseEvent;
        public event EventHandler FocusEmailEvent;
        public event EventHandler FocusEditorEvent;

        private ICommand _sendFeedbackCommand;
        /// <summary>
        /// Created lazily, so every read returns the same command instance.
        /// </summary>
        public ICommand SendFeedbackCommand => _sendFeedbackCommand ?? (_sendFeedbackCommand = new Command(OnSendFeedback));

        private ICommand _cancelFeedbackCommand;
        public ICommand CancelFeedbackCommand => _cancelFeedbackCommand ?? (_cancelFeedbackCommand = new Command(OnCancelFeedback));

        public Microsoft.Maui.Controls.Editor EditorField;
        public Microsoft.Maui.Controls.Entry EmailField;

        public AzureFunctionsFeedbackDto Feedback
        {
            get => _feedback;
            set
            {
                // Uses reference comparison, so editing fields of the current Feedback raises no
                // change notification.
                if (_feedback == value)
                    return;
                _feedback = value;
                OnPropertyChanged(nameof(Feedback));
            }
        }

        public void SetFocus()
        {
            FocusEditorEvent?.Invoke(this, EventArgs.Empty);
        }

        private void OnSendFeedback()
        {
            try
            {
                // The message is checked before the email, so each tap focuses at most one field
                // and returns without closing.
                if (string.IsNullOrWhiteSpace(Feedback.Message))
                {
                    FocusEditorEvent?.Invoke(this, EventArgs.Empty);
                    return;
                }

                if (string.IsNullOrWhiteSpace(Feedback.Email) || !Feedback.Email.IsValidEmail())
                {
                    FocusEmailEvent?.Invoke(this, EventArgs.Empty);
                    return;
                }

                Feedback.ClientId = AppSettings.ClientId.ToString();

                // The post is not awaited, so the popup closes at once and a failed post is only
                // logged; the catch below sees only errors thrown before the post starts.
                AzureFunctionsApiClient.PostFeedback(Feedback)
                    .SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when attempting to post in-app feedback."));
                CloseEvent?.Invoke(this, true);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while sending app review feedback.");
            }
        }

        private void OnCancelFeedback()
        {
            CloseEvent?.Invoke(this, false);
        }
    }
}

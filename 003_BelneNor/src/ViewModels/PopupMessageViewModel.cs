/*
 * Backs a popup message. Title, message, button texts, cancel-button visibility and the actions to
 * run are bindable properties stored on this object. AcceptCommand and CancelCommand each raise
 * ClosePopupEvent first and then run their optional action, so listeners hear about the close
 * before the action runs.
 */
using BelneNor.ExtensionMethods;
using BelneNor.PartialViews;
using System.Windows.Input;

namespace BelneNor.ViewModels
{
    public class PopupMessageViewModel : BindableObject
    {
        /// <summary>
        /// The properties are registered with PopupMessageView as the declaring type, but their
        /// values live on this object.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PopupMessageView));
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(PopupMessageView));
        /// <summary>
        /// The default texts are localized once, when these static fields are initialized, and are
        /// shared by every instance.
        /// </summary>
        public static readonly BindableProperty CancelTextProperty = BindableProperty.Create(nameof(CancelText), typeof(string), typeof(PopupMessageView), "Cancel".Localize());
        public static readonly BindableProperty AcceptTextProperty = BindableProperty.Create(nameof(AcceptText), typeof(string), typeof(PopupMessageView), "OK".Localize());
        /// <summary>
        /// The cancel button stays hidden unless this is set to true.
        /// </summary>
        public static readonly BindableProperty ShowCancelButtonProperty = BindableProperty.Create(nameof(ShowCancelButton), typeof(bool), typeof(PopupMessageView), false, BindingMode.OneWay);
        public static readonly BindableProperty AcceptActionProperty = BindableProperty.Create(nameof(AcceptAction), typeof(Action), typeof(PopupMessageView));
        public static readonly BindableProperty CancelActionProperty = BindableProperty.Create(nameof(CancelAction), typeof(Action), typeof(PopupMessageView));

        private ICommand _acceptCommand;
        private ICommand _cancelCommand;

        public event EventHandler ClosePopupEvent;

        /// <summary>
        /// Created on first read and reused. ClosePopupEvent is raised even when no AcceptAction is
        /// set.
        /// </summary>
        public ICommand AcceptCommand => _acceptCommand ??= new Command(() =>
        {
            ClosePopupEvent?.Invoke(this, EventArgs.Empty);
            AcceptAction?.Invoke();
        });

        /// <summary>
        /// Same order as accept: close first, then the optional CancelAction.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new Command(() =>
        {
            ClosePopupEvent?.Invoke(this, EventArgs.Empty);
            CancelAction?.Invoke();
        });

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string CancelText
        {
            get => (string)GetValue(CancelTextProperty);
            set => SetValue(CancelTextProperty, value);
        }

        public string AcceptText
        {
            get => (string)GetValue(AcceptTextProperty);
            set => SetValue(AcceptTextProperty, value);
        }

        public bool ShowCancelButton
        {
            get => (bool)GetValue(ShowCancelButtonProperty);
            set => SetValue(ShowCancelButtonProperty, value);
        }

        /// <summary>
        /// Actions are stored as bindable values, so a binding can supply them. A null action
        /// leaves the command only closing the popup.
        /// </summary>
        public Action AcceptAction
        {
            get => (Action)GetValue(AcceptActionProperty);
            set => SetValue(AcceptActionProperty, value);
        }

        public Action CancelAction
        {
            get => (Action)GetValue(CancelActionProperty);
            set => SetValue(CancelActionProperty, value);
        }
    }
}

namespace BelneNor.ViewModels
{
    /// <summary>
    /// The confirm/cancel popup with a switch under its message (e.g. "do not show again"); the switch
    /// writes IsSwitchToggled back.
    /// </summary>
    public class MessageViewWithSwitchViewModel : PopupMessageViewModel
    {
        public static readonly BindableProperty SwitchTextProperty = BindableProperty.Create(nameof(SwitchText), typeof(string), typeof(MessageViewWithSwitchViewModel));
        public static readonly BindableProperty IsSwitchToggledProperty = BindableProperty.Create(nameof(IsSwitchToggled), typeof(bool), typeof(MessageViewWithSwitchViewModel), false, BindingMode.TwoWay);

        public string SwitchText
        {
            get => (string)GetValue(SwitchTextProperty);
            set => SetValue(SwitchTextProperty, value);
        }

        public bool IsSwitchToggled
        {
            get => (bool)GetValue(IsSwitchToggledProperty);
            set => SetValue(IsSwitchToggledProperty, value);
        }
    }
}

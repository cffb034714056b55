/*
 * Gives a tab button a bindable Command property, TabCommand, which defaults to null and binds
 * one-way.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.Controls
{
    public class ExtendedTabButton : TabButton
    {
        public ExtendedTabButton()
        {
        }


        public static readonly BindableProperty OnTappedProperty = BindableProperty.Create(
            "TabCommand", typeof(Command),
            typeof(ExtendedTabButton), null,
            BindingMode.OneWay);

        public Command TabCommand
        {
            get { return (Command)GetValue(OnTappedProperty); }
            set
            {
                SetValue(OnTappedProperty, value);
                // Raises the change notice on every set, even when the value is unchanged, where
                // SetValue alone would not.
                this.OnPropertyChanged("TabCommand");
            }
        }

    }
}

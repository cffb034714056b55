/*
 * A content view that acts as its own binding source, so its XAML can bind to Text, TextColor,
 * HighlightColor and TappedCommand. Changing IsSelected recolours the text and highlight through a
 * property-changed callback. A tap runs TappedCommand, which forwards to whatever command is bound
 * to ButtonCommand, passing a null parameter.
 */
using System.Windows.Input;

namespace BelneNor.Controls;

public partial class BorderedButton : ContentView
{
    private ICommand _tappedCommand;
    /// <summary>
    /// The callback runs only when the value actually changes, and the default is false. A button
    /// that is never selected therefore keeps the TextColor default and a null HighlightColor until
    /// IsSelected first turns true.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(
            nameof(IsSelected),
            typeof(bool),
            typeof(BorderedButton),
            propertyChanged: OnIsSelectedChanged);
    public static readonly BindableProperty ButtonCommandProperty =
        BindableProperty.Create(nameof(ButtonCommandProperty), typeof(Command), typeof(BorderedButton));
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(BorderedButton));
    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BorderedButton),Color.FromArgb("#E1E1E1"));
    public static readonly BindableProperty HighlightColorProperty =
        BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(BorderedButton));

    public BorderedButton()
    {
        InitializeComponent();
        // Binding the content to this control lets the XAML bind Text, TextColor, HighlightColor and TappedCommand
        // directly to this control's own properties.
        Content.BindingContext = this;
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public ICommand TappedCommand
    {
        get
        {
            // Created on first read and then reused, so every binding receives the same command
            // instance.
            return _tappedCommand??=new Command(OnTapped);
        }
    }

    public Command ButtonCommand
    {
        get => (Command)GetValue(ButtonCommandProperty);
        set => SetValue(ButtonCommandProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public Color HighlightColor
    {
        get => (Color)GetValue(HighlightColorProperty);
        set => SetValue(HighlightColorProperty, value);
    }

    private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var myButton=(BorderedButton)bindable;
        if ((bool)newValue)
        {
            myButton.TextColor = Colors.White;
            myButton.HighlightColor = Color.FromArgb("#FDD33B");
        }
        else
        {
            // The unselected text color is read from the application's resource dictionary, so
            // that key must be defined there.
            myButton.TextColor =  (Color)Application.Current.Resources["DimButtonUnselectedColor"];
            myButton.HighlightColor = Color.FromArgb("#E1E1E1");
        }
    }


    private void OnTapped()
    {

        // If no command is bound to ButtonCommand, a tap does nothing.
        ButtonCommand?.Execute(null);
    }
}

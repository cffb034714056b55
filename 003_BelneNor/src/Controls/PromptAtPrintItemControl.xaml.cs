using System.Windows.Input;

namespace BelneNor.Controls;

/// <summary>
/// One prompt of a template at print time: the prompt's caption above its value, an icon beside the
/// value (its input type, or a clear icon once it holds something) and the validation error below.
/// Tapping the value runs TappedCommand, tapping the icon ImageTappedCommand.
/// </summary>
public partial class PromptAtPrintItemControl : ContentView
{
    public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(PromptAtPrintItemControl));
    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public static readonly BindableProperty TextValueProperty = BindableProperty.Create(nameof(TextValue), typeof(string), typeof(PromptAtPrintItemControl), defaultBindingMode: BindingMode.TwoWay);
    public string TextValue
    {
        get => (string)GetValue(TextValueProperty);
        set => SetValue(TextValueProperty, value);
    }

    public static readonly BindableProperty InputTypeImageProperty = BindableProperty.Create(nameof(InputTypeImage), typeof(ImageSource), typeof(PromptAtPrintItemControl));
    public ImageSource InputTypeImage
    {
        get => (ImageSource)GetValue(InputTypeImageProperty);
        set => SetValue(InputTypeImageProperty, value);
    }

    public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(PromptAtPrintItemControl));
    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }

    public static readonly BindableProperty ImageTappedCommandProperty = BindableProperty.Create(nameof(ImageTappedCommand), typeof(ICommand), typeof(PromptAtPrintItemControl));
    public ICommand ImageTappedCommand
    {
        get => (ICommand)GetValue(ImageTappedCommandProperty);
        set => SetValue(ImageTappedCommandProperty, value);
    }

    public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(PromptAtPrintItemControl), false);
    public bool HasError
    {
        get => (bool)GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(PromptAtPrintItemControl));
    public string ErrorText
    {
        get => (string)GetValue(ErrorTextProperty);
        set => SetValue(ErrorTextProperty, value);
    }

    /// <summary>
    /// A read-only value can't be typed into; the tap goes through to TappedCommand instead.
    /// </summary>
    public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(PromptAtPrintItemControl), false);
    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public PromptAtPrintItemControl()
    {
        InitializeComponent();
    }
}

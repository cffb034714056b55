/*
 * Exposes a thumbnail file name, a frame colour, a command and a layout model as bindable
 * properties, each defaulting to two-way binding. The constructor builds the XAML content and
 * makes the control the source of that content's bindings, so the inner XAML reads these
 * properties while pages bind them from outside.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Controls;

/// <summary>
/// A safety layout control, displays a thumbnail and takes user input for selection of a safety layout
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SafetyLayoutControl : ContentView
{
    /// <summary>
    /// These properties are bound from the control's own XAML, because the constructor makes the
    /// control the binding context of its content.
    /// </summary>
    public static readonly BindableProperty ThumbnailImageFileNameProperty =
    BindableProperty.Create(nameof(ThumbnailImageFileName), typeof(string), typeof(SafetyLayoutControl), null, BindingMode.TwoWay);

    public static readonly BindableProperty FrameColorProperty =
    BindableProperty.Create(nameof(FrameColor), typeof(Color), typeof(SafetyLayoutControl), Colors.White, BindingMode.TwoWay);

    public static readonly BindableProperty TappedCommandProperty =
    BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(SafetyLayoutControl), null, BindingMode.TwoWay);

    public static readonly BindableProperty SafetyLayoutDataProperty =
    BindableProperty.Create(nameof(SafetyLayoutData), typeof(Models.SafetyLayout), typeof(SafetyLayoutControl), null, BindingMode.TwoWay);

    public string ThumbnailImageFileName
    {
        get => (string)GetValue(ThumbnailImageFileNameProperty);
        // Bindings and styles write through SetValue directly and skip this setter, so the extra
        // OnPropertyChanged runs only when code assigns the property.
        set
        {
            SetValue(ThumbnailImageFileNameProperty, value);
            OnPropertyChanged(nameof(ThumbnailImageFileName));
        }
    }
    public Color FrameColor
    {
        get => (Color)GetValue(FrameColorProperty);
        set
        {
            SetValue(FrameColorProperty, value);
            OnPropertyChanged(nameof(FrameColor));
        }
    }
    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set
        {
            SetValue(TappedCommandProperty, value);
            OnPropertyChanged(nameof(TappedCommand));
        }
    }
    public Models.SafetyLayout SafetyLayoutData
    {
        get => (Models.SafetyLayout)GetValue(SafetyLayoutDataProperty);
        // Unlike the other three setters, this one relies on SetValue's own change notification
        // alone.
        set => SetValue(SafetyLayoutDataProperty, value);
    }

    public SafetyLayoutControl()
    {
        InitializeComponent();
        // InitializeComponent creates Content, so this must follow it. Setting the context on
        // Content leaves the control's own BindingContext inherited from its parent, so a page's
        // bindings on the control still resolve.
        Content.BindingContext = this;
    }
}

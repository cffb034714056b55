/*
 * A MAUI content view that exposes three string bindable properties and a tap command, so a XAML
 * template can bind a font's name and status, a substitute text and a substituted font name. Each
 * string property defaults to an empty string and binds two-way by default. Each also has a static
 * change callback that casts the bindable object to this view and writes the new value back
 * through the instance setter.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.PartialViews;

public partial class SubstituteFontViewCell : ContentView
{
	public SubstituteFontViewCell()
	{
		// Loads the companion XAML; the controls it declares exist only after this call.
		InitializeComponent();
	}

    public string FontNameAndStatus
    {
        get => (string)GetValue(FontNameAndStatusProperty);
        set => SetValue(FontNameAndStatusProperty, value);
    }

    /// <summary>
    /// Backing store for FontNameAndStatus; the wrapper property only forwards to GetValue and
    /// SetValue on this field.
    /// </summary>
    public static readonly BindableProperty FontNameAndStatusProperty = BindableProperty.Create(
          propertyName: nameof(FontNameAndStatus),
          returnType: typeof(string),
          declaringType: typeof(SubstituteFontViewCell),
          defaultValue: string.Empty,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: OnFontStatusChanged);

    private static void OnFontStatusChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SubstituteFontViewCell control)
        {
            // A null new value stays null here, because ?. skips ToString, so null does not fall
            // back to the empty default.
            control.FontNameAndStatus = newValue?.ToString();
        }
    }

    public string SubstituteText
    {
        get => (string)GetValue(SubstituteTextProperty);
        set => SetValue(SubstituteTextProperty, value);
    }

    public static readonly BindableProperty SubstituteTextProperty = BindableProperty.Create(
          propertyName: nameof(SubstituteText),
          returnType: typeof(string),
          declaringType: typeof(SubstituteFontViewCell),
          defaultValue: string.Empty,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: OnSubstituteTextChanged);

    private static void OnSubstituteTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SubstituteFontViewCell control)
        {
            control.SubstituteText = newValue?.ToString();
        }
    }

    public string SubstitutedFontName
    {
        get => (string)GetValue(SubstitutedFontNameProperty);
        set => SetValue(SubstitutedFontNameProperty, value);
    }

    /// <summary>
    /// Registered the same way as the other two string properties; its callback repeats the same
    /// cast-and-write-back pattern.
    /// </summary>
    public static readonly BindableProperty SubstitutedFontNameProperty = BindableProperty.Create(
          propertyName: nameof(SubstitutedFontName),
          returnType: typeof(string),
          declaringType: typeof(SubstituteFontViewCell),
          defaultValue: string.Empty,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: OnSubstituteFontNameChanged);

    private static void OnSubstituteFontNameChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SubstituteFontViewCell control)
        {
            control.SubstitutedFontName = newValue?.ToString();
        }
    }

    public Command ViewTappedCommand
    {
        get => (Command)GetValue(ViewTappedCommandProperty);
        set => SetValue(ViewTappedCommandProperty, value);
    }

    /// <summary>
    /// No defaultValue is given, so the command is null until a binding or caller assigns one, and
    /// no change callback is registered.
    /// </summary>
    public static readonly BindableProperty ViewTappedCommandProperty = BindableProperty.Create(
         propertyName: nameof(ViewTappedCommand),
         returnType: typeof(Command),
         declaringType: typeof(SubstituteFontViewCell),
         defaultBindingMode: BindingMode.TwoWay);
}

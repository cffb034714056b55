/*
 * A popup view model that exposes a title, a message and two buttons as bindable properties, so a
 * popup view can bind its labels, commands, styles and the secondary button's visibility to one
 * object. Each property is read and written through the BindableObject value store, so setting one
 * raises change notification for bound views. Defaults give an "OK"/"CANCEL" pair with both
 * buttons shown and the dark modal button styles.
 */
using System.Windows.Input;
using BelneNor.ExtensionMethods;

namespace BelneNor.ViewModels;

public class BasicPopupViewModel : PopupMessageViewModel
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(
		nameof(Title),
		typeof(string),
		typeof(BasicPopupViewModel),
		default(string));

	public string Title
	{
		get { return (string)GetValue(TitleProperty); }
		set { SetValue(TitleProperty, value); }
	}

	public static readonly BindableProperty MessageProperty = BindableProperty.Create(
		nameof(Message),
		typeof(string),
		typeof(BasicPopupViewModel),
		default(string));
		
	public string Message
	{
		get { return (string)GetValue(MessageProperty); }
		set { SetValue(MessageProperty, value); }
	}
	
	/// <summary>
	/// The localized default is computed once, when the static field is initialized, so later
	/// language changes do not alter the default text of new instances.
	/// </summary>
	public static readonly BindableProperty SecondaryButtonTextProperty = BindableProperty.Create(
		nameof(SecondaryButtonText),
		typeof(string),
		typeof(BasicPopupViewModel),
		"CANCEL".Localize());

	public string SecondaryButtonText
	{
		get { return (string)GetValue(SecondaryButtonTextProperty); }
		set { SetValue(SecondaryButtonTextProperty, value); }
	}

	/// <summary>
	/// A plain auto-property without a BindableProperty, so changing it raises no change
	/// notification for bindings.
	/// </summary>
	public bool DoNotShowWarningAgain { get; set; }

	public static readonly BindableProperty PrimaryButtonTextProperty = BindableProperty.Create(
		nameof(PrimaryButtonText),
		typeof(string),
		typeof(BasicPopupViewModel),
		"OK".Localize());
		
	public string PrimaryButtonText
	{
		get { return (string)GetValue(PrimaryButtonTextProperty); }
		set { SetValue(PrimaryButtonTextProperty, value); }
	}

	public static readonly BindableProperty PrimaryButtonCommandProperty = BindableProperty.Create(
		nameof(PrimaryButtonCommand),
		typeof(ICommand),
		typeof(BasicPopupViewModel),
		default(ICommand));
		
	public ICommand PrimaryButtonCommand
	{
		get { return (ICommand)GetValue(PrimaryButtonCommandProperty); }
		set { SetValue(PrimaryButtonCommandProperty, value); }
	}

	public static readonly BindableProperty SecondaryButtonCommandProperty = BindableProperty.Create(
		nameof(SecondaryButtonCommand),
		typeof(ICommand),
		typeof(BasicPopupViewModel),
		default(ICommand));
	
	public ICommand SecondaryButtonCommand
	{
		get { return (ICommand)GetValue(SecondaryButtonCommandProperty); }
		set { SetValue(SecondaryButtonCommandProperty, value); }
	}

	/// <summary>
	/// Defaults to true, so the secondary button is shown unless a caller turns it off.
	/// </summary>
	public static readonly BindableProperty DoShowSecondaryButtonProperty = BindableProperty.Create(
		nameof(DoShowSecondaryButton),
		typeof(bool),
		typeof(BasicPopupViewModel),
		true);
		
	public bool DoShowSecondaryButton
	{
		get { return (bool)GetValue(DoShowSecondaryButtonProperty); }
		set { SetValue(DoShowSecondaryButtonProperty, value); }
	}

	/// <summary>
	/// The default style is fetched from the application resources by a value creator, so the
	/// lookup happens per instance when the value is first needed rather than at type
	/// initialization.
	/// </summary>
	public static readonly BindableProperty PrimaryButtonStyleProperty = BindableProperty.Create(
		nameof(PrimaryButtonStyle),
		typeof(Style),
		typeof(BasicPopupViewModel),
		defaultValueCreator:  bindable =>Application.Current.Resources["DarkModalOkButtonStyle"]);
		
	public Style PrimaryButtonStyle
	{
		get { return (Style)GetValue(PrimaryButtonStyleProperty); }
		set { SetValue(PrimaryButtonStyleProperty, value); }
	}

	/// <summary>
	/// Looked up the same way as the primary style, but with the cancel style key.
	/// </summary>
	public static readonly BindableProperty SecondaryButtonStyleProperty = BindableProperty.Create(
		nameof(SecondaryButtonStyle),
		typeof(Style),
		typeof(BasicPopupViewModel),
		defaultValueCreator:  bindable =>Application.Current.Resources["DarkModalCancelButtonStyle"]);
		
	public Style SecondaryButtonStyle
	{
		get { return (Style)GetValue(SecondaryButtonStyleProperty); }
		set { SetValue(SecondaryButtonStyleProperty, value); }
	}
}

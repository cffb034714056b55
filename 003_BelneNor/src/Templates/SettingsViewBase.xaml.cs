/*
 * Defines the bindable properties of a settings-row template: a left image, a title, a right
 * image, error and warning text, a tap command and a title minimum width. All are settable from
 * XAML and bind two-way by default. Most properties only store and return values through GetValue
 * and SetValue. DoCollapseLeftImageImageHolder and TitleMargin have no backing store, so the
 * change callbacks of CollapseLeftImageHolder and IsLeftImageVisible raise change notifications
 * for them by name so bindings re-read them. The constructor loads the XAML layout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using System.Windows.Input;
using BelneNor.Converters;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace BelneNor.Templates;

public partial class SettingsViewBase : ContentView
{
	// Left Image
	public static readonly BindableProperty CollapseLeftImageHolderProperty = BindableProperty.Create(nameof(CollapseLeftImageHolder), typeof(bool), typeof(SettingsViewBase), false, BindingMode.TwoWay, propertyChanged: CollapseLeftImageHolderPropertyChanged);

    /// <summary>
    /// Defaults to false. On its own it collapses nothing: it only takes effect when
    /// IsLeftImageVisible is also false, as combined in DoCollapseLeftImageImageHolder.
    /// </summary>
    public bool CollapseLeftImageHolder
    {
        get { return (bool)GetValue(CollapseLeftImageHolderProperty); }
        set { SetValue(CollapseLeftImageHolderProperty, value); }
    }

    /// <summary>
    /// Raises change notifications for the two computed properties, which cannot notify by
    /// themselves. The strings must match the property names exactly, or bindings to those
    /// properties silently stop refreshing.
    /// </summary>
    protected static void CollapseLeftImageHolderPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        ((SettingsViewBase)bindable).OnPropertyChanged("DoCollapseLeftImageImageHolder");
		((SettingsViewBase)bindable).OnPropertyChanged("TitleMargin");
    }

    /// <summary>
    /// Defaults to null, and no callback is attached, so changing the image does not affect the
    /// collapse state.
    /// </summary>
    public static readonly BindableProperty LeftImageSourceProperty = BindableProperty.Create(nameof(LeftImageSource), typeof(ImageSource), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public ImageSource LeftImageSource
    {
        get { return (ImageSource)GetValue(LeftImageSourceProperty); }
        set { SetValue(LeftImageSourceProperty, value); }
    }

    /// <summary>
    /// Defaults to true, so the left image shows unless a caller turns it off.
    /// </summary>
    public static readonly BindableProperty IsLeftImageVisibleProperty = BindableProperty.Create(nameof(IsLeftImageVisible), typeof(bool), typeof(SettingsViewBase), true, BindingMode.TwoWay, propertyChanged: OnIsLeftImageVisiblePropertyChanged);

    public bool IsLeftImageVisible
    {   
        get { return (bool)GetValue(IsLeftImageVisibleProperty); }
        set { SetValue(IsLeftImageVisibleProperty, value); }
    }

    /// <summary>
    /// Raises the same pair of notifications as the collapse callback, because
    /// DoCollapseLeftImageImageHolder reads both inputs and must refresh when either one changes.
    /// </summary>
    private static void OnIsLeftImageVisiblePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        ((SettingsViewBase)bindable).OnPropertyChanged("DoCollapseLeftImageImageHolder");
        ((SettingsViewBase)bindable).OnPropertyChanged("TitleMargin");
    }

    public static readonly BindableProperty LeftImageAutomationIdProperty = BindableProperty.Create(nameof(LeftImageAutomationId), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string LeftImageAutomationId
    {
        get { return (string)GetValue(LeftImageAutomationIdProperty); }
        set { SetValue(LeftImageAutomationIdProperty, value); }
    }

    /// <summary>
    /// Computed on each read. For example, collapse true and visible false gives true; collapse
    /// true and visible true gives false; collapse false always gives false.
    /// </summary>
    public bool DoCollapseLeftImageImageHolder
    {
        get
        {
            return CollapseLeftImageHolder && !IsLeftImageVisible;
        }
    }

    /// <summary>
    /// Defaults to null. Nothing in this class executes the command; it is only held for the layout
    /// to bind to.
    /// </summary>
    public static readonly BindableProperty ViewTappedCommandProperty = BindableProperty.Create(nameof(ViewTappedCommand), typeof(ICommand), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public ICommand ViewTappedCommand
    {
        get { return (ICommand)GetValue(ViewTappedCommandProperty); }
        set { SetValue(ViewTappedCommandProperty, value); }
    }
    
    // Title
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SettingsViewBase), string.Empty, BindingMode.TwoWay);
    /// <summary>
    /// Defaults to string.Empty rather than the null used by the other text properties, so a title
    /// binding never starts out null.
    /// </summary>
    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    public static readonly BindableProperty TitleAutomationIdProperty = BindableProperty.Create(nameof(TitleAutomationId), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string TitleAutomationId
    {
        get { return (string)GetValue(TitleAutomationIdProperty); }
        set { SetValue(TitleAutomationIdProperty, value); }
    }

	/// <summary>
	/// Returns a new zero Thickness on every read, whatever the left-image settings are. The
	/// left-image callbacks still raise its notification, so bindings re-query it and receive zero
	/// again.
	/// </summary>
	public Thickness TitleMargin
	{
		get
		{
			return new Thickness(0);
		}
	}

    // Right Image
    public static readonly BindableProperty RightImageSourceProperty = BindableProperty.Create(nameof(RightImageSource), typeof(ImageSource), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public ImageSource RightImageSource
    {
        get { return (ImageSource)GetValue(RightImageSourceProperty); }
        set { SetValue(RightImageSourceProperty, value); }
    }

    /// <summary>
    /// Unlike the left image, this has no change callback, since no computed property depends on
    /// it.
    /// </summary>
    public static readonly BindableProperty IsRightImageVisibleProperty = BindableProperty.Create(nameof(IsRightImageVisible), typeof(bool), typeof(SettingsViewBase), true, BindingMode.TwoWay);

    public bool IsRightImageVisible
    {
        get { return (bool)GetValue(IsRightImageVisibleProperty); }
        set { SetValue(IsRightImageVisibleProperty, value); }
    }

    public static readonly BindableProperty RightImageAutomationIdProperty = BindableProperty.Create(nameof(RightImageAutomationId), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string RightImageAutomationId
    {
        get { return (string)GetValue(RightImageAutomationIdProperty); }
        set { SetValue(RightImageAutomationIdProperty, value); }
    }

    // Error
    public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SettingsViewBase), false, BindingMode.TwoWay);

    /// <summary>
    /// HasError and ErrorText are independent. Setting the text does not set this flag, and the
    /// reverse is also true.
    /// </summary>
    public bool HasError
    {
        get { return (bool)GetValue(HasErrorProperty); }
        set { SetValue(HasErrorProperty, value); }
    }

    public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string ErrorText
    {
        get { return (string)GetValue(ErrorTextProperty); }
        set { SetValue(ErrorTextProperty, value); }
    }

    public static readonly BindableProperty ErrorTextAutomationIdProperty = BindableProperty.Create(nameof(ErrorTextAutomationId), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string ErrorTextAutomationId
    {
        get { return (string)GetValue(ErrorTextAutomationIdProperty); }
        set { SetValue(ErrorTextAutomationIdProperty, value); }
    }

    // Warning
    public static readonly BindableProperty HasWarningProperty = BindableProperty.Create(nameof(HasWarning), typeof(bool), typeof(SettingsViewBase), false, BindingMode.TwoWay);

    /// <summary>
    /// HasWarning and WarningText are independent, like the error pair, and no code here relates
    /// warnings to errors.
    /// </summary>
    public bool HasWarning
    {
        get { return (bool)GetValue(HasWarningProperty); }
        set { SetValue(HasWarningProperty, value); }
    }

    public static readonly BindableProperty WarningTextProperty = BindableProperty.Create(nameof(WarningText), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string WarningText
    {
        get { return (string)GetValue(WarningTextProperty); }
        set { SetValue(WarningTextProperty, value); }
    }

    public static readonly BindableProperty WarningTextAutomationIdProperty = BindableProperty.Create(nameof(WarningTextAutomationId), typeof(string), typeof(SettingsViewBase), null, BindingMode.TwoWay);

    public string WarningTextAutomationId
    {
        get { return (string)GetValue(WarningTextAutomationIdProperty); }
        set { SetValue(WarningTextAutomationIdProperty, value); }
    }

	/// <summary>
	/// Defaults to -1.0, the value MAUI size requests use to mean no request has been set.
	/// </summary>
	public static readonly BindableProperty TitleMinWidthRequestProperty = BindableProperty.Create(nameof(TitleMinWidthRequest), typeof(double), typeof(SettingsViewBase), -1.0, BindingMode.TwoWay);

    public double TitleMinWidthRequest
    {
        get { return (double)GetValue(TitleMinWidthRequestProperty); }
        set { SetValue(TitleMinWidthRequestProperty, value); }
    }

    /// <summary>
    /// InitializeComponent must run first so the named elements of the XAML exist before any
    /// binding or property change reaches them.
    /// </summary>
    public SettingsViewBase()
    {
        InitializeComponent();
    }
}

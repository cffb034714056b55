/*
 * Backs a content view that shows a title with optional title, left and right images, each image
 * having its own visibility flag, tap command and margin. Each setting is a static
 * BindableProperty registered on this type with a matching CLR property that reads and writes it
 * through GetValue and SetValue. None of the registrations pass a validation delegate or change
 * callback, so this code-behind never reacts to a change itself. The constructor only loads the
 * paired XAML, which is what builds the visuals.
 */
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Controls;

public partial class TitledContentControl : BaseClasses.BaseContentView
{
    /// <summary>
    /// The arguments are name, value type, owner type, default, default binding mode and
    /// validateValue. TwoWay here means a binding that names no Mode also writes changes from the
    /// control back to its source. The trailing null means any string, including null, is accepted.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title),
            typeof(string),
            typeof(TitledContentControl),
            default(string),
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// The default is null, so no title image is set until a caller or binding supplies one.
    /// </summary>
    public static readonly BindableProperty TitleImageProperty = BindableProperty.Create(nameof(TitleImage),
            typeof(ImageSource),
            typeof(TitledContentControl),
            default(ImageSource),
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// default(bool) is false, which is the same starting value that the left and right visibility
    /// flags spell out as a literal false.
    /// </summary>
    public static readonly BindableProperty IsTitleImageVisibleProperty = BindableProperty.Create(nameof(IsTitleImageVisible),
            typeof(bool),
            typeof(TitledContentControl),
            default(bool),
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// The command defaults to null, and the getter returns null until a command is bound or
    /// assigned.
    /// </summary>
    public static readonly BindableProperty TitleImageTappedCommandProperty =
        BindableProperty.Create(nameof(TitleImageTappedCommand),
            typeof(ICommand),
            typeof(TitledContentControl),
            default(ICommand),
            BindingMode.TwoWay,
            null);
    
    /// <summary>
    /// default(Thickness) is zero on all four sides, so the image starts with no margin.
    /// </summary>
    public static readonly BindableProperty TitleImageMarginProperty = BindableProperty.Create(nameof(TitleImageMargin),
            typeof(Thickness),
            typeof(TitledContentControl),
            default(Thickness),
            BindingMode.TwoWay,
            null);
    
    public static readonly BindableProperty RightImageProperty = BindableProperty.Create(nameof(RightImage),
            typeof(ImageSource),
            typeof(TitledContentControl),
            default(ImageSource),
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// The registration pattern repeats for the right image: a source, a visibility flag, a tap
    /// command and a margin.
    /// </summary>
    public static readonly BindableProperty IsRightImageVisibleProperty = BindableProperty.Create(nameof(IsRightImageVisible),
            typeof(bool),
            typeof(TitledContentControl),
            false,
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// nameof ignores the space before the closing parenthesis, so the registered name is still
    /// "RightImageTappedCommand" and matches the CLR property.
    /// </summary>
    public static readonly BindableProperty RightImageTappedCommandProperty = BindableProperty.Create(nameof(RightImageTappedCommand ),
            typeof(ICommand),
            typeof(TitledContentControl),
            default(ICommand),
            BindingMode.TwoWay,
            null);

    public static readonly BindableProperty RightImageMarginProperty = BindableProperty.Create(nameof(RightImageMargin),
            typeof(Thickness),
            typeof(TitledContentControl),
            default(Thickness),
            BindingMode.TwoWay,
            null);

    /// <summary>
    /// The left image group mirrors the right image group, with the same defaults of null, false,
    /// null and a zero Thickness.
    /// </summary>
    public static readonly BindableProperty LeftImageProperty = BindableProperty.Create(nameof(LeftImage),
            typeof(ImageSource),
            typeof(TitledContentControl),
            default(ImageSource),
            BindingMode.TwoWay,
            null);

    public static readonly BindableProperty IsLeftImageVisibleProperty = BindableProperty.Create(nameof(IsLeftImageVisible),
            typeof(bool),
            typeof(TitledContentControl),
            false,
            BindingMode.TwoWay,
            null);

    public static readonly BindableProperty LeftImageTappedCommandProperty = BindableProperty.Create(nameof(LeftImageTappedCommand ),
            typeof(ICommand),
            typeof(TitledContentControl),
            default(ICommand),
            BindingMode.TwoWay,
            null);

    public static readonly BindableProperty LeftImageMarginProperty = BindableProperty.Create(nameof(LeftImageMargin),
            typeof(Thickness),
            typeof(TitledContentControl),
            default(Thickness),
            BindingMode.TwoWay,
            null);
    
    /// <summary>
    /// The wrapper stores nothing of its own, and bindings set in XAML go straight to the
    /// BindableProperty without passing through this setter.
    /// </summary>
    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    public ImageSource TitleImage
    {
        get { return (ImageSource)GetValue(TitleImageProperty); }
        set { SetValue(TitleImageProperty, value); }
    }

    public bool IsTitleImageVisible
    {
        // GetValue returns a boxed value, and the unboxing cast cannot meet null because the
        // registration supplies a bool default.
        get { return (bool)GetValue(IsTitleImageVisibleProperty); }
        set { SetValue(IsTitleImageVisibleProperty, value); }
    }

    public ICommand TitleImageTappedCommand
    {
        get { return (ICommand)GetValue(TitleImageTappedCommandProperty); }
        set { SetValue(TitleImageTappedCommandProperty, value); }
    }
    
    public Thickness TitleImageMargin
    {
        // Thickness is a struct, so callers get a copy, and changing one side needs a full new
        // Thickness assigned.
        get { return (Thickness)GetValue(TitleImageMarginProperty); }
        set { SetValue(TitleImageMarginProperty, value); }
    }

    public ImageSource RightImage
    {
        get { return (ImageSource)GetValue(RightImageProperty); }
        set { SetValue(RightImageProperty, value); }
    }

    public bool IsRightImageVisible
    {
        get { return (bool)GetValue(IsRightImageVisibleProperty); }
        set { SetValue(IsRightImageVisibleProperty, value); }
    }

    public ICommand RightImageTappedCommand
    {
        get { return (ICommand)GetValue(RightImageTappedCommandProperty); }
        set { SetValue(RightImageTappedCommandProperty, value); }
    }

    public Thickness RightImageMargin
    {
        get { return (Thickness)GetValue(RightImageMarginProperty); }
        set { SetValue(RightImageMarginProperty, value); }
    }

    public ImageSource LeftImage
    {
        get { return (ImageSource)GetValue(LeftImageProperty); }
        set { SetValue(LeftImageProperty, value); }
    }

    public bool IsLeftImageVisible
    {
        get { return (bool)GetValue(IsLeftImageVisibleProperty); }
        set { SetValue(IsLeftImageVisibleProperty, value); }
    }

    public ICommand LeftImageTappedCommand
    {
        get { return (ICommand)GetValue(LeftImageTappedCommandProperty); }
        set { SetValue(LeftImageTappedCommandProperty, value); }
    }

    public Thickness LeftImageMargin
    {
        get { return (Thickness)GetValue(LeftImageMarginProperty); }
        set { SetValue(LeftImageMarginProperty, value); }
    }

    public TitledContentControl()
	{
		// InitializeComponent builds the child elements from the XAML paired with this partial
		// class. Any bindings in that markup read the properties above once the view exists.
		InitializeComponent();
	}
}

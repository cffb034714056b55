/*
 * A reusable header view with an optional left image, a title, an optional right image and an
 * optional header image, each exposed as a bindable property that a page can set or bind. The
 * control sets itself as its own binding context, so its markup binds straight to these
 * properties. Two computed values, DoCollapseLeftImageImageHolder and TitleMargin, are derived
 * from CollapseLeftImageHolder and IsLeftImageVisible. Because they are plain getters, the
 * property-changed callbacks on those two inputs raise change notifications so bound views re-read
 * them. Tap handling is delegated to the ICommand properties the host supplies.
 */
using System.Windows.Input;

namespace BelneNor.Controls;

public partial class CustomSafetyHeaderControl : ContentView
{
    /// <summary>
    /// Defaults to false, so the left image slot keeps its space unless a caller asks to collapse
    /// it. Its change callback refreshes both derived values.
    /// </summary>
    public static readonly BindableProperty CollapseLeftImageHolderProperty =
    BindableProperty.Create(nameof(CollapseLeftImageHolder), typeof(bool), typeof(CustomSafetyHeaderControl), false, BindingMode.OneWay, propertyChanged: CollapseLeftImageHolderPropertyChanged);
    public bool CollapseLeftImageHolder
    {
        get => (bool)GetValue(CollapseLeftImageHolderProperty);
        set => SetValue(CollapseLeftImageHolderProperty, value);
    }

    public static readonly BindableProperty LeftImageSourceProperty = BindableProperty.Create(nameof(LeftImageSource), typeof(ImageSource), typeof(CustomSafetyHeaderControl), null);
    public ImageSource LeftImageSource
    {
        get => (ImageSource)GetValue(LeftImageSourceProperty);
        set => SetValue(LeftImageSourceProperty, value);
    }

    /// <summary>
    /// Defaults to true. It has a change callback because it feeds the collapse rule, unlike
    /// IsRightImageVisible.
    /// </summary>
    public static readonly BindableProperty IsLeftImageVisibleProperty = BindableProperty.Create(nameof(IsLeftImageVisible), typeof(bool), typeof(CustomSafetyHeaderControl), true, BindingMode.OneWay, propertyChanged: OnIsLeftImageVisiblePropertyChanged);
    public bool IsLeftImageVisible
    {
        get => (bool)GetValue(IsLeftImageVisibleProperty);
        set => SetValue(IsLeftImageVisibleProperty, value);
    }

    public static readonly BindableProperty LeftImageAutomationIdProperty = BindableProperty.Create(nameof(LeftImageAutomationId), typeof(string), typeof(CustomSafetyHeaderControl), null);
    public string LeftImageAutomationId
    {
        get => (string)GetValue(LeftImageAutomationIdProperty);
        set => SetValue(LeftImageAutomationIdProperty, value);
    }

    /// <summary>
    /// True only when collapsing is requested and the left image is hidden. For example,
    /// CollapseLeftImageHolder true with IsLeftImageVisible false gives true, while
    /// CollapseLeftImageHolder true with IsLeftImageVisible true gives false, so a visible image is
    /// never collapsed away.
    /// </summary>
    public bool DoCollapseLeftImageImageHolder => CollapseLeftImageHolder && !IsLeftImageVisible;

    public static readonly BindableProperty ViewTappedCommandProperty =
    BindableProperty.Create(nameof(ViewTappedCommand), typeof(ICommand), typeof(CustomSafetyHeaderControl), null);
    public ICommand ViewTappedCommand
    {
        get => (ICommand)GetValue(ViewTappedCommandProperty);
        set => SetValue(ViewTappedCommandProperty, value);
    }

    public static readonly BindableProperty RightImageTappedCommandProperty =
    BindableProperty.Create(nameof(RightImageTappedCommand), typeof(ICommand), typeof(CustomSafetyHeaderControl), null);
    public ICommand RightImageTappedCommand
    {
        get => (ICommand)GetValue(RightImageTappedCommandProperty);
        set => SetValue(RightImageTappedCommandProperty, value);
    }

    public static readonly BindableProperty TitleProperty =
    BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomSafetyHeaderControl), "");
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty TitleAutomationIdProperty = BindableProperty.Create(nameof(TitleAutomationId), typeof(string), typeof(CustomSafetyHeaderControl), null);
    public string TitleAutomationId
    {
        get => (string)GetValue(TitleAutomationIdProperty);
        set => SetValue(TitleAutomationIdProperty, value);
    }

    /// <summary>
    /// Computed on each read, so it changes only when the callbacks announce it. With the holder
    /// collapsed it returns 0 on all sides; otherwise it returns 12 on the left and 0 elsewhere.
    /// </summary>
    public Thickness TitleMargin
    {
        get
        {
            if (DoCollapseLeftImageImageHolder)
            {
                return new Thickness(0);
            }
            return new Thickness(12, 0, 0, 0);
        }
    }


    public static readonly BindableProperty RightImageSourceProperty = BindableProperty.Create(nameof(RightImageSource), typeof(ImageSource), typeof(CustomSafetyHeaderControl), null);
    public ImageSource RightImageSource
    {
        get => (ImageSource)GetValue(RightImageSourceProperty);
        set => SetValue(RightImageSourceProperty, value);
    }

    /// <summary>
    /// Defaults to true, and it has no change callback because neither the title margin nor the
    /// collapse rule depends on it.
    /// </summary>
    public static readonly BindableProperty IsRightImageVisibleProperty = BindableProperty.Create(nameof(IsRightImageVisible), typeof(bool), typeof(CustomSafetyHeaderControl), true);
    public bool IsRightImageVisible
    {
        get => (bool)GetValue(IsRightImageVisibleProperty);
        set => SetValue(IsRightImageVisibleProperty, value);
    }

    public static readonly BindableProperty RightImageAutomationIdProperty = BindableProperty.Create(nameof(RightImageAutomationId), typeof(string), typeof(CustomSafetyHeaderControl), null);
    public string RightImageAutomationId
    {
        get => (string)GetValue(RightImageAutomationIdProperty);
        set => SetValue(RightImageAutomationIdProperty, value);
    }

    /// <summary>
    /// Defaults to -1, the value MAUI size requests use to mean no explicit request, so the title
    /// sizes itself unless a caller sets a minimum.
    /// </summary>
    public static readonly BindableProperty TitleMinWidthRequestProperty = BindableProperty.Create(nameof(TitleMinWidthRequest), typeof(double), typeof(CustomSafetyHeaderControl), -1d);
    public double TitleMinWidthRequest
    {
        get => (double)GetValue(TitleMinWidthRequestProperty);
        set => SetValue(TitleMinWidthRequestProperty, value);
    }

    public static readonly BindableProperty HeaderImageProperty = BindableProperty.Create(nameof(HeaderImage), typeof(ImageSource), typeof(CustomSafetyHeaderControl));
    public ImageSource HeaderImage
    {
        get => (ImageSource)GetValue(HeaderImageProperty);
        set => SetValue(HeaderImageProperty, value);
    }

    /// <summary>
    /// Defaults to false, so any HeaderImage stays hidden until this is turned on.
    /// </summary>
    public static readonly BindableProperty IsHeaderImageVisibleProperty = BindableProperty.Create(nameof(IsHeaderImageVisible), typeof(bool), typeof(CustomSafetyHeaderControl), false);
    public bool IsHeaderImageVisible
    {
        get => (bool)GetValue(IsHeaderImageVisibleProperty);
        set => SetValue(IsHeaderImageVisibleProperty, value);
    }

    /// <summary>
    /// InitializeComponent builds the markup before the binding context is set. Setting
    /// BindingContext to this means any later assignment of a different BindingContext to the
    /// control would replace the source its own bindings read from.
    /// </summary>
    public CustomSafetyHeaderControl()
    {
        InitializeComponent();

        BindingContext = this;
    }

    /// <summary>
    /// Neither derived property is bindable, so without these two notifications bound views would
    /// keep the old collapse state and margin after this value changes.
    /// </summary>
    protected static void CollapseLeftImageHolderPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        ((CustomSafetyHeaderControl)bindable).OnPropertyChanged(nameof(DoCollapseLeftImageImageHolder));
        ((CustomSafetyHeaderControl)bindable).OnPropertyChanged(nameof(TitleMargin));
    }

    /// <summary>
    /// Mirrors the collapse callback, because DoCollapseLeftImageImageHolder and TitleMargin depend
    /// on both inputs, and a change to either must refresh both.
    /// </summary>
    private static void OnIsLeftImageVisiblePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        ((CustomSafetyHeaderControl)bindable).OnPropertyChanged(nameof(DoCollapseLeftImageImageHolder));
        ((CustomSafetyHeaderControl)bindable).OnPropertyChanged(nameof(TitleMargin));
    }
}

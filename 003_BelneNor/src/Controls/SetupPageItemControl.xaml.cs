/*
 * A selectable setup-page tile whose look and tap behaviour come from bindable properties. Setting
 * IsSelected to true clears IsSelected on the other SetupPageItemControl children of the same
 * parent Layout, so selecting one tile deselects its siblings. After every IsSelected change the
 * control raises a change notification for FrameColor, so bindings re-read the selected or
 * unselected colour. Errors during that update are logged rather than thrown to the caller.
 */
using CymeNia.Logging;

namespace BelneNor.Controls;

using System;
using System.Linq;
using System.Windows.Input;

public partial class SetupPageItemControl
{
    /// <summary>
    /// The extra OnPropertyChanged runs only when this CLR setter is called from code; values
    /// arriving through a binding go straight to SetValue and skip it.
    /// </summary>
    public string ThumbnailImageFileName
    {
        get { return (string)GetValue(ThumbnailImageFileNameProperty); }
        set
        {
            SetValue(ThumbnailImageFileNameProperty, value);
            OnPropertyChanged(nameof(ThumbnailImageFileName));
        }
    }
    public static readonly BindableProperty ThumbnailImageFileNameProperty =
        BindableProperty.Create(nameof(ThumbnailImageFileName),
                                typeof(string),
                                typeof(SetupPageItemControl),
                                default(string),
                                BindingMode.OneWay);



    public bool ShowThumbnailImage
    {
        get { return (bool)GetValue(ShowThumbnailImageProperty); }
        set
        {
            SetValue(ShowThumbnailImageProperty, value);
        }
    }
    public static readonly BindableProperty ShowThumbnailImageProperty =
        BindableProperty.Create(nameof(ShowThumbnailImage),
                                typeof(bool),
                                typeof(SetupPageItemControl),
                                true,
                                BindingMode.OneWay);

    public string ThumbnailText
    {
        get { return (string)GetValue(ThumbnailTextProperty); }
        set
        {
            SetValue(ThumbnailTextProperty, value);
            OnPropertyChanged(nameof(ThumbnailText));
        }
    }
    public static readonly BindableProperty ThumbnailTextProperty =
        BindableProperty.Create(nameof(ThumbnailText),
                                typeof(string),
                                typeof(SetupPageItemControl),
                                default(string),
                                BindingMode.OneWay);


    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set
        {
            SetValue(IsSelectedProperty, value);
        }
    }
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SetupPageItemControl), false, propertyChanged: OnIsSelectedPropertyChanged);

    public Color SelectedFrameColor
    {
        get { return (Color)GetValue(SelectedFrameColorProperty); }
        set
        {
            SetValue(SelectedFrameColorProperty, value);
            OnPropertyChanged(nameof(SelectedFrameColor));
        }
    }
    /// <summary>
    /// The default is read from the application resources when the static field is initialized, so
    /// the BlueHighlightColor key must already be loaded and hold a Color before this type is first
    /// used.
    /// </summary>
    public static readonly BindableProperty SelectedFrameColorProperty =
        BindableProperty.Create(nameof(SelectedFrameColor),
                                typeof(Color),
                                typeof(SetupPageItemControl),
                                (Color)Application.Current.Resources["BlueHighlightColor"],
                                BindingMode.OneWay);

    public Color UnSelectedFrameColor
    {
        get { return (Color)GetValue(UnSelectedFrameColorProperty); }
        set
        {
            SetValue(UnSelectedFrameColorProperty, value);
            OnPropertyChanged(nameof(UnSelectedFrameColor));
        }
    }
    /// <summary>
    /// Same precondition as the selected colour: AppBackgroundColor must be present in the
    /// application resources when the type is first touched.
    /// </summary>
    public static readonly BindableProperty UnSelectedFrameColorProperty =
        BindableProperty.Create(nameof(UnSelectedFrameColor),
                                typeof(Color),
                                typeof(SetupPageItemControl),
                                Application.Current.Resources["AppBackgroundColor"],
                                BindingMode.OneWay);


    /// <summary>
    /// Computed on each read and not backed by a bindable property, so bindings learn of a change
    /// only through the notification raised in OnIsSelectedPropertyChanged. Changing
    /// SelectedFrameColor alone does not raise a FrameColor notification. Example: with IsSelected
    /// true this returns SelectedFrameColor; with it false, UnSelectedFrameColor.
    /// </summary>
    public Color FrameColor => IsSelected ? SelectedFrameColor : UnSelectedFrameColor;


    public ICommand? TappedCommand
    {
        get { return (ICommand?)GetValue(TappedCommandProperty); }
        set
        {
            SetValue(TappedCommandProperty, value);
        }
    }
    public static readonly BindableProperty TappedCommandProperty =
        BindableProperty.Create(nameof(TappedCommand),
                                typeof(ICommand),
                                typeof(SetupPageItemControl),
                                default(ICommand),
                                BindingMode.OneWay);

    public object? TappedCommandParameter
    {
        get { return (object?)GetValue(TappedCommandParameterProperty); }
        set
        {
            SetValue(TappedCommandParameterProperty, value);
        }
    }
    public static readonly BindableProperty TappedCommandParameterProperty =
        BindableProperty.Create(nameof(TappedCommandParameter),
                                typeof(object),
                                typeof(SetupPageItemControl),
                                default(object),
                                BindingMode.OneWay);

    public object? Data
    {
        get { return (object?)GetValue(DataProperty); }
        set
        {
            SetValue(DataProperty, value);
        }
    }
    public static readonly BindableProperty DataProperty =
        BindableProperty.Create(nameof(Data),
                                typeof(object),
                                typeof(SetupPageItemControl),
                                default(object),
                                BindingMode.OneWay);



    public Style ItemTextStyle
    {
        get { return (Style)GetValue(ItemTextStyleProperty); }
        set
        {
            SetValue(ItemTextStyleProperty, value);
        }
    }

    public static readonly BindableProperty ItemTextStyleProperty =
        BindableProperty.Create(nameof(ItemTextStyle),
                                typeof(Style),
                                typeof(SetupPageItemControl),
                                default(Style),
                                BindingMode.OneWay);



    public SetupPageItemControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Static callback registered on IsSelectedProperty. It runs only when the stored value
    /// actually changes, which is what stops the sibling loop from cascading.
    /// </summary>
    static void OnIsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        try
        {
            // Only a true value clears the siblings; a false value just refreshes this control's
            // FrameColor.
            if ((bool)newValue)
            {
                // If the parent is not a Layout, for example a ContentView, or the control has no
                // parent yet, no siblings are cleared.
                var parent = ((SetupPageItemControl)bindable).Parent as Layout;
                if (parent != null)
                {
                    // Example: tiles A, B and C share a layout and B is selected. Setting A to
                    // true sets B to false, which re-enters this handler with false and only
                    // refreshes B's FrameColor. C is already false, so its callback does not fire.
                    foreach (var thisControl in parent.Children.OfType<SetupPageItemControl>())
                    {
                        // Skipping the control being selected keeps this loop from undoing its own
                        // new true value.
                        if (thisControl != (SetupPageItemControl)bindable)
                            thisControl.IsSelected = false;
                    }
                }
            }

            ((SetupPageItemControl)bindable).OnPropertyChanged(nameof(FrameColor));
        }
        catch (Exception ex)
        {
            // Covers failures in the casts and in the sibling updates; the exception is logged and
            // not rethrown.
            ProxyLogger.Instance.Error(typeof(SetupPageItemControl), ex, "Error when changing selected control.");
        }
    }
}

/*
 * A preset category card that passes an image, top text, bottom text, app names and a list height
 * from bindings into its XAML layout. Changes to the image or either text invalidate the layout. A
 * lazily created command flips the up arrow, down arrow and apps list grid together.
 * ToggleAppListGridIsVisible sets only the grid. Two plain bool properties raise PropertyChanged
 * themselves so bindings can follow them.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelneNor.Pages;

namespace BelneNor.Controls;

public partial class PresetCategoryCardControl : ContentView
{
    /// <summary>
    /// Command that toggles the visibility of the arrows and the apps list grid.
    /// </summary>
    public ICommand ArrowTappedCommand => 
        _arrowTappedCommand ?? (_arrowTappedCommand = new Command(OnArrowTapped));

    /// <summary>
    /// Names of the apps shown in the apps list.
    /// </summary>
    public static readonly BindableProperty AppsCollectionProperty =
           BindableProperty.Create(nameof(AppsCollection),
                typeof(ObservableCollection<string>),
                typeof(PresetCategoryCardControl),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// CollectionView height request property.
    /// </summary>
    public static readonly BindableProperty CollectionViewHeightRequestProperty =
          BindableProperty.Create(nameof(CollectionViewHeightRequest),
               typeof(double),
               typeof(PresetCategoryCardControl),
               defaultValue: 0.0,
               defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Bottom text to diplay below the apps list.
    /// </summary>
    public static readonly BindableProperty BottomTextProperty =
        BindableProperty.Create(nameof(BottomText),
            typeof(string),
            typeof(PresetCategoryCardControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                // The cast assumes the property is only ever set on this control type;
                // invalidating makes the card measure itself again, since different text can
                // change its size.
                var control = (PresetCategoryCardControl)bindable;
                control.InvalidateLayout();
            });

    /// <summary>
    /// Category image to diplay at the top.
    /// </summary>
    public static readonly BindableProperty CategoryImageProperty =
        BindableProperty.Create(nameof(CategoryImage),
            typeof(ImageSource),
            typeof(PresetCategoryCardControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                // A new image source may have different dimensions from the old one, so the card
                // is measured again here too.
                var control = (PresetCategoryCardControl)bindable;
                control.InvalidateLayout();
            });

    /// <summary>
    /// Top text to display.
    /// </summary>
    public static readonly BindableProperty CategoryTextProperty =
        BindableProperty.Create(nameof(CategoryText),
            typeof(string),
            typeof(PresetCategoryCardControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                var control = (PresetCategoryCardControl)bindable;
                control.InvalidateLayout();
            });

    /// <summary>
    /// Command associated with clicking the card.
    /// </summary>
    public static readonly BindableProperty TappedCommandProperty =
          BindableProperty.Create(nameof(TappedCommand),
               typeof(Command),
               typeof(PresetCategoryIconsPage),
               defaultValue: null,
               defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Null until ArrowTappedCommand is first read; that getter then stores a single Command, so
    /// every later read returns the same instance.
    /// </summary>
    private ICommand _arrowTappedCommand;
    /// <summary>
    /// Backing fields for properties that are not bindable; their setters notify listeners only
    /// when the value actually changes, so assigning the same value twice raises no event.
    /// </summary>
    private bool _selectionImageIsVisible;
    private bool _showBottomText;

    /// <summary>
    /// Constructor.
    /// </summary>
    public PresetCategoryCardControl()
	{
		// Builds the XAML tree and assigns the named elements UpArrow, DownArrow and AppsListGrid
		// that the methods below rely on.
		InitializeComponent();
	}

    /// <summary>
    /// Defaults to null, so the card has no list of names until one is bound or assigned.
    /// </summary>
    public ObservableCollection<string> AppsCollection
    {
        get { return (ObservableCollection<string>)GetValue(AppsCollectionProperty); }
        set { SetValue(AppsCollectionProperty, value); }
    }

    /// <summary>
    /// Defaults to 0.0, so a requested height of zero applies unless a value is bound.
    /// </summary>
    public double CollectionViewHeightRequest
    {
        get { return (double)GetValue(CollectionViewHeightRequestProperty); }
        set { SetValue(CollectionViewHeightRequestProperty, value); }
    }

    public string BottomText
    {
        get { return (string)GetValue(BottomTextProperty); }
        set { SetValue(BottomTextProperty, value); }
    }

    public ImageSource CategoryImage
    {
        get { return (ImageSource)GetValue(CategoryImageProperty); }
        set { SetValue(CategoryImageProperty, value); }
    }

    public string CategoryText
    {
        get { return (string)GetValue(CategoryTextProperty); }
        set { SetValue(CategoryTextProperty, value); }
    }

    public ICommand TappedCommand
    {
        get { return (Command)GetValue(TappedCommandProperty); }
        set { SetValue(TappedCommandProperty, value); }
    }

    public bool SelectionImageIsVisible
    {
        get { return _selectionImageIsVisible; }
        set
        {
            if (_selectionImageIsVisible != value)
            {
                _selectionImageIsVisible = value;
                OnPropertyChanged(nameof(SelectionImageIsVisible));
            }
        }
    }

    /// <summary>
    /// Plain auto-property with no change notification; bindings that read it will not see later
    /// assignments.
    /// </summary>
    public string Category { get; set; }

    public bool ShowBottomText
    {
        get { return _showBottomText; }
        set
        {
            if (_showBottomText != value)
            {
                _showBottomText = value;
                OnPropertyChanged(nameof(ShowBottomText));
            }
        }
    }

    /// <summary>
    /// Callback for arrow tapped.
    /// </summary>
    private void OnArrowTapped()
    {
        // Each tap inverts all three elements independently. If the grid and the up arrow start
        // hidden and the down arrow visible, one tap shows the grid and up arrow and hides the
        // down arrow, and a second tap restores the start. If the starting states differ from that
        // pairing, they stay that way through every tap.
        UpArrow.IsVisible = !UpArrow.IsVisible;
        DownArrow.IsVisible = !DownArrow.IsVisible;
        AppsListGrid.IsVisible = !AppsListGrid.IsVisible;
    }

    /// <summary>
    /// Accessor to set the visibility of the apps list grid.
    /// </summary>
    public void ToggleAppListGridIsVisible(bool isVisible)
    {
        // Only the grid changes here; the arrows keep their current state, and the next arrow tap
        // inverts all three from whatever they are at that point.
        AppsListGrid.IsVisible = isVisible;
    }
}

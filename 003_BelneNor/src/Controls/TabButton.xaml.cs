/*
 * A tab header control that is its own binding context. InternalTabSelectedCommand marks the tab
 * selected and forwards (this, true) to the externally supplied TabSelectedCommand. The IsSelected
 * setter applies the underline colour and label opacity for the selected or unselected state. The
 * colour fields are read from Application.Current resources when the instance is created, so the
 * application and those resource keys must exist before a TabButton is constructed.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Controls;

public partial class TabButton : ContentView
{
    private ICommand? _internalTabSelected;

    /// <summary>
    /// Resolved once per instance at construction; later changes to the resource are not picked up.
    /// </summary>
    private Microsoft.Maui.Graphics.Color _textColor = (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["BlackTextColor"];

    private Microsoft.Maui.Graphics.Color _underlineColor = (Microsoft.Maui.Graphics.Color)Application.Current.Resources["TabHighlightColor"];
    private Microsoft.Maui.Graphics.Color _tabBackgroundColor = (Microsoft.Maui.Graphics.Color)Application.Current.Resources["BottomSheetHeaderColor"];
    private Microsoft.Maui.Graphics.Color _notUnderlineColor = (Microsoft.Maui.Graphics.Color)Application.Current.Resources["AppBackgroundColor"];
    private bool _isSelected;
    private bool _initialSizeAllocated;

    public Command<Tuple<TabButton, bool>>? TabSelectedCommand { get; set; }

    /// <summary>
    /// Created lazily on first access. TabSelected ignores the tuple it receives.
    /// </summary>
    public ICommand InternalTabSelectedCommand => _internalTabSelected ??= new Command<Tuple<TabButton, bool>>(TabSelected);

    public static readonly BindableProperty TabTitleProperty = BindableProperty.Create(
        "TabTitle",
        typeof(string),
        typeof(TabButton),
        "Text",
        BindingMode.TwoWay);

    public string? TabTitle
    {
        get { return (string?)GetValue(TabTitleProperty); }
        set
        {
            SetValue(TabTitleProperty, value);
            OnPropertyChanged("TabTitle");
        }
    }

    public Microsoft.Maui.Graphics.Color TextColor
    {
        get { return _textColor; }
        set {
            // Any colour other than the BlackTextColor resource forces full opacity. Setting it
            // back to black does not lower the opacity again until IsSelected is next assigned.
            if(value != (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["BlackTextColor"])
            {
                TabLabel.Opacity = 1;
            }
            _textColor = value;
            OnPropertyChanged("TextColor");
        }
    }

    //Identificates what content is loaded in TabContent
    public Guid TabID{ get; set; }

    public View? TabContent { get; set; }

    public Microsoft.Maui.Graphics.Color UnderlineColor
    {
        get { return _underlineColor; }
        set
        {
            // No change notification is raised and LineHighlight is not repainted here, so a new
            // value only shows on the next IsSelected assignment.
            if (!value.Equals(_underlineColor))
            {
                _underlineColor = value;
            }
        }
    }

    public Microsoft.Maui.Graphics.Color TabBackgroundColor
    {
        get { return _tabBackgroundColor; }
        set
        {
            if (!value.Equals(_tabBackgroundColor))
            {
                _tabBackgroundColor = value;
                OnPropertyChanged("TabBackgroundColor");
            }
        }
    }

    public Microsoft.Maui.Graphics.Color NotUnderlineColor
    {
        get { return _notUnderlineColor; }
        set
        {
            if (!value.Equals(_notUnderlineColor))
            {
                _notUnderlineColor = value;
            }
        }
    }

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }

        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }

            // This runs even when the value did not change, so assigning the same value reapplies
            // the colours. Label opacity is left untouched when the text colour equals the
            // WhiteTextColor resource.
            if (_isSelected)
            {
                LineHighlight.Color = UnderlineColor;
                if (TextColor != (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["WhiteTextColor"])
                {
                    TabLabel.Opacity = 0.87;
                }

                OnPropertyChanged("TabLabel");
            }
            else
            {
                LineHighlight.Color = NotUnderlineColor;
                if (TextColor != (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["WhiteTextColor"])
                {
                    TabLabel.Opacity = 0.43;
                }

                OnPropertyChanged("TabLabel");
            }
        }
    }

    public double CachedWidth { get; set ; }

    public string? AutoId { get; set; }

    public TabButton()
    {
        InitializeComponent();

        BindingContext = this;
    }

    private void TabSelected(Tuple<TabButton, bool> tupleOfTabButtonAndBoolToTriggerSelectedEvent)
    {
        // Always selects this tab, whatever the tuple argument was. The receiver gets this
        // instance so it can tell which tab was chosen.
        IsSelected = true;
        var selectedTuple = new Tuple<TabButton, bool>(this, true);
        if (TabSelectedCommand != null && TabSelectedCommand.CanExecute(selectedTuple))
        {
            TabSelectedCommand.Execute(selectedTuple);
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Records only the first allocated width above -1, and later resizes leave CachedWidth
        // unchanged.
        if (!_initialSizeAllocated && Width > -1)
        {
            CachedWidth = Width;
            _initialSizeAllocated = true;
        }
    }
}

/*
 * A settings control lets the user pick one of two icons, with a single bool, Icon1IsSelected,
 * holding the choice and bound two-way. A tap on either icon runs an internal command that sets
 * that bool. Its change callback recomputes both icons' background colours and opacities from
 * SelectionColor, then runs the bound command of whichever icon became selected. Changing
 * SelectionColor recomputes the same attributes without running any command.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Templates;

public partial class SettingsTwoIconsSelectionView : SettingsViewBase
{
    /// <summary>
    /// Starts highlighted to match Icon1IsSelected's default of true. The resource key must exist
    /// in application resources when the view is constructed. After that, UpdateIconAttributes is
    /// the only writer of both background fields.
    /// </summary>
    private Color _icon1BackgroundColor = (Color)Application.Current.Resources["DarkButtonHighlightColor"];
    private Color _icon2BackgroundColor = Colors.Transparent;
    private ICommand _internalIcon1TappedCommand;
    private ICommand _internalIcon2TappedCommand;

    public SettingsTwoIconsSelectionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Created once on first access and cached. A tap only sets the bool, so tapping icon 1 while
    /// it is already selected causes no change callback and runs no command.
    /// </summary>
    public ICommand InternalIcon1TappedCommand => _internalIcon1TappedCommand ??= new Command(() => Icon1IsSelected = true);

    /// <summary>
    /// Mirrors the icon 1 command: selecting icon 2 means setting Icon1IsSelected to false.
    /// </summary>
    public ICommand InternalIcon2TappedCommand => _internalIcon2TappedCommand ??= new Command(() => Icon1IsSelected = false);

    #region BindableProperty

    public static readonly BindableProperty Icon1ImageSourceProperty =
        BindableProperty.Create(nameof(Icon1ImageSource), typeof(ImageSource), typeof(SettingsTwoIconsSelectionView));

    public static readonly BindableProperty Icon2ImageSourceProperty =
        BindableProperty.Create(nameof(Icon2ImageSource), typeof(ImageSource), typeof(SettingsTwoIconsSelectionView));

    public static readonly BindableProperty Icon1ImageOpacityProperty =
        BindableProperty.Create(nameof(Icon1ImageOpacity), typeof(double), typeof(SettingsTwoIconsSelectionView), 1.0);

    public static readonly BindableProperty Icon2ImageOpacityProperty =
        BindableProperty.Create(nameof(Icon2ImageOpacity), typeof(double), typeof(SettingsTwoIconsSelectionView), 0.54);

    public static readonly BindableProperty Icon1AutomationIdProperty =
        BindableProperty.Create(nameof(Icon1AutomationId), typeof(string), typeof(SettingsTwoIconsSelectionView));

    public static readonly BindableProperty Icon2AutomationIdProperty =
        BindableProperty.Create(nameof(Icon2AutomationId), typeof(string), typeof(SettingsTwoIconsSelectionView));

    /// <summary>
    /// Typed as Command rather than ICommand, so a bound value must be a Command instance.
    /// </summary>
    public static readonly BindableProperty Icon1SelectedCommandProperty =
        BindableProperty.Create(nameof(Icon1SelectedCommand), typeof(Command), typeof(SettingsTwoIconsSelectionView));

    public static readonly BindableProperty Icon2SelectedCommandProperty =
        BindableProperty.Create(nameof(Icon2SelectedCommand), typeof(Command), typeof(SettingsTwoIconsSelectionView));

    /// <summary>
    /// Defaults to true. TwoWay mode lets a tap push the new choice back to the bound source.
    /// </summary>
    public static readonly BindableProperty Icon1IsSelectedProperty =
        BindableProperty.Create(nameof(Icon1IsSelected), typeof(bool), typeof(SettingsTwoIconsSelectionView), true, BindingMode.TwoWay,
            propertyChanged: Icon1IsSelectedPropertyChanged);

    public static readonly BindableProperty SelectionColorProperty =
        BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SettingsTwoIconsSelectionView),
            Application.Current.Resources["DarkButtonHighlightColor"],
            propertyChanged: (bindable, oldValue, newValue) => ((SettingsTwoIconsSelectionView)bindable).UpdateIconAttributes());

    public ImageSource Icon1ImageSource
    {
        get => (ImageSource)GetValue(Icon1ImageSourceProperty);
        set => SetValue(Icon1ImageSourceProperty, value);
    }

    public ImageSource Icon2ImageSource
    {
        get => (ImageSource)GetValue(Icon2ImageSourceProperty);
        set => SetValue(Icon2ImageSourceProperty, value);
    }

    public double Icon1ImageOpacity
    {
        get => (double)GetValue(Icon1ImageOpacityProperty);
        set => SetValue(Icon1ImageOpacityProperty, value);
    }

    public double Icon2ImageOpacity
    {
        get => (double)GetValue(Icon2ImageOpacityProperty);
        set => SetValue(Icon2ImageOpacityProperty, value);
    }

    public string Icon1AutomationId
    {
        get => (string)GetValue(Icon1AutomationIdProperty);
        set => SetValue(Icon1AutomationIdProperty, value);
    }

    public string Icon2AutomationId
    {
        get => (string)GetValue(Icon2AutomationIdProperty);
        set => SetValue(Icon2AutomationIdProperty, value);
    }

    public Command Icon1SelectedCommand
    {
        get => (Command)GetValue(Icon1SelectedCommandProperty);
        set => SetValue(Icon1SelectedCommandProperty, value);
    }

    public Command Icon2SelectedCommand
    {
        get => (Command)GetValue(Icon2SelectedCommandProperty);
        set => SetValue(Icon2SelectedCommandProperty, value);
    }

    public bool Icon1IsSelected
    {
        get => (bool)GetValue(Icon1IsSelectedProperty);
        set => SetValue(Icon1IsSelectedProperty, value);
    }

    public Color SelectionColor
    {
        get => (Color)GetValue(SelectionColorProperty);
        set => SetValue(SelectionColorProperty, value);
    }

    public Color Icon1BackgroundColor
    {
        get => _icon1BackgroundColor;
        private set
        {
            // Skips equal values, so bindings get no redundant PropertyChanged. The parameterless
            // OnPropertyChanged reports this property's own name.
            if (_icon1BackgroundColor == value) return;
            _icon1BackgroundColor = value;
            OnPropertyChanged();
        }
    }

    public Color Icon2BackgroundColor
    {
        get => _icon2BackgroundColor;
        private set
        {
            if (_icon2BackgroundColor == value) return;
            _icon2BackgroundColor = value;
            OnPropertyChanged();
        }
    }

    private static void Icon1IsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var newIsSelected = (bool)newValue;
        var slider = (SettingsTwoIconsSelectionView)bindable;
        // Visuals update first. Then at most one command runs: icon 1's when the new value is
        // true, icon 2's when it is false, each only if bound and CanExecute(null) returns true.
        slider.UpdateIconAttributes();
        if (newIsSelected && slider.Icon1SelectedCommand?.CanExecute(null) == true)
        {
            slider.Icon1SelectedCommand.Execute(null);
        }

        if (!newIsSelected && slider.Icon2SelectedCommand?.CanExecute(null) == true)
        {
            slider.Icon2SelectedCommand.Execute(null);
        }
    }

    private void UpdateIconAttributes()
    {
        // Example: with Icon1IsSelected false, icon 1 becomes transparent at opacity 0.54, and
        // icon 2 takes SelectionColor at opacity 1.0. The opacity lines write the bindable
        // properties, replacing any value set from outside.
        Icon1BackgroundColor = Icon1IsSelected ? SelectionColor : Colors.Transparent;
        Icon2BackgroundColor = (Icon1IsSelected) ? Colors.Transparent : SelectionColor;
        Icon1ImageOpacity = (Icon1IsSelected) ? 1.0 : 0.54;
        Icon2ImageOpacity = (Icon1IsSelected) ? 0.54 : 1.0;
    }

    #endregion BindableProperty
}

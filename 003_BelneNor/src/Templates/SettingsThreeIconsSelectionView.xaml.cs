/*
 * Presents three tappable icons as a single-choice setting. The integer IconSelected is the shared
 * state: 1 to 3 picks an icon, and 0 means none is chosen. Internal tap commands, bound from the
 * XAML, toggle IconSelected. Its change callback then recomputes each icon's background color and
 * opacity through UpdateIconAttributes, and runs the matching Icon1/2/3SelectedCommand supplied by
 * the consumer. Because IconSelected binds two-way, a page can also drive the selection, and the
 * same callback fires. Changing SelectionColor re-runs only the visual update, so no selection
 * command executes.
 */
using System.Windows.Input;

namespace BelneNor.Templates;

public partial class SettingsThreeIconsSelectionView : SettingsViewBase
{
	public SettingsThreeIconsSelectionView()
	{
		InitializeComponent();
		
	}

	#region Bindables 

		/// <summary>
		/// Tapping icon 1 is ignored while it has no image. Otherwise it toggles: from any other
		/// value IconSelected becomes 1, and tapping when it is already 1 sets 0, leaving no icon
		/// chosen.
		/// </summary>
		public ICommand InternalIcon1TappedCommand => _internalIcon1TappedCommand ?? new Command(() =>
        {
			if (this.Icon1ImageSource == null)
				return;
			
			this.IconSelected = this.IconSelected == 1 ? 0 : 1;
        });

    /// <summary>
    /// Created on first access and kept in its backing field.
    /// </summary>
    public ICommand InternalIcon2TappedCommand =>
        _internalIcon2TappedCommand ??= new Command(() =>
        {
            // Toggles as icon 1 does but without an image check. For example, IconSelected 1
            // becomes 2, and 2 becomes 0.
            this.IconSelected = this.IconSelected == 2 ? 0 : 2;
        });

    public ICommand InternalIcon3TappedCommand =>
        _internalIcon3TappedCommand ??= new Command(() =>
        {
            this.IconSelected = this.IconSelected == 3 ? 0 : 3;
        });

    public static readonly BindableProperty Icon1ImageSourceProperty =
        BindableProperty.Create("Icon1ImageSource", typeof(ImageSource), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public ImageSource Icon1ImageSource
    {
        get => (ImageSource)GetValue(Icon1ImageSourceProperty);
        set => SetValue(Icon1ImageSourceProperty, value);
    }

    public static readonly BindableProperty Icon2ImageSourceProperty =
        BindableProperty.Create("Icon2ImageSource", typeof(ImageSource), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public ImageSource Icon2ImageSource
    {
        get => (ImageSource)GetValue(Icon2ImageSourceProperty);
        set => SetValue(Icon2ImageSourceProperty, value);
    }

    public static readonly BindableProperty Icon3ImageSourceProperty =
        BindableProperty.Create("Icon3ImageSource", typeof(ImageSource), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public ImageSource Icon3ImageSource
    {
        get => (ImageSource)GetValue(Icon3ImageSourceProperty);
        set => SetValue(Icon3ImageSourceProperty, value);
    }

    /// <summary>
    /// The defaults of 1.0, 0.54 and 0.54 match what UpdateIconAttributes produces for the default
    /// IconSelected of 1. The view therefore starts consistent before any change callback has run.
    /// </summary>
    public static readonly BindableProperty Icon1ImageOpacityProperty =
        BindableProperty.Create("Icon1ImageOpacity", typeof(double), typeof(SettingsThreeIconsSelectionView), defaultValue: 1.0, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public double Icon1ImageOpacity
    {
        get => (double)GetValue(Icon1ImageOpacityProperty);
        set => SetValue(Icon1ImageOpacityProperty, value);
    }

    public static readonly BindableProperty Icon2ImageOpacityProperty =
        BindableProperty.Create("Icon2ImageOpacity", typeof(double), typeof(SettingsThreeIconsSelectionView), defaultValue: 0.54, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public double Icon2ImageOpacity
    {
        get => (double)GetValue(Icon2ImageOpacityProperty);
        set => SetValue(Icon2ImageOpacityProperty, value);
    }

    public static readonly BindableProperty Icon3ImageOpacityProperty =
        BindableProperty.Create("Icon3ImageOpacity", typeof(double), typeof(SettingsThreeIconsSelectionView), defaultValue: 0.54, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public double Icon3ImageOpacity
    {
        get => (double)GetValue(Icon3ImageOpacityProperty);
        set => SetValue(Icon3ImageOpacityProperty, value);
    }

    /// <summary>
    /// Lets UI automation locate each icon individually; the value is passed through to the XAML
    /// unchanged.
    /// </summary>
    public static readonly BindableProperty Icon1AutomationIdProperty =
        BindableProperty.Create("Icon1AutomationId", typeof(string), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public string Icon1AutomationId
    {
        get => (string)GetValue(Icon1AutomationIdProperty);
        set => SetValue(Icon1AutomationIdProperty, value);
    }

    public static readonly BindableProperty Icon2AutomationIdProperty =
       BindableProperty.Create("Icon2AutomationId", typeof(string), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public string Icon2AutomationId
    {
        get => (string)GetValue(Icon2AutomationIdProperty);
        set => SetValue(Icon2AutomationIdProperty, value);
    }

    public static readonly BindableProperty Icon3AutomationIdProperty =
       BindableProperty.Create("Icon3AutomationId", typeof(string), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public string Icon3AutomationId
    {
        get => (string)GetValue(Icon3AutomationIdProperty);
        set => SetValue(Icon3AutomationIdProperty, value);
    }

    /// <summary>
    /// Consumer callbacks run after the matching icon becomes selected. They receive a null
    /// parameter and are skipped when null or when CanExecute returns false.
    /// </summary>
    public static readonly BindableProperty Icon1SelectedCommandProperty =
               BindableProperty.Create("Icon1SelectedCommand", typeof(Command), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public Command Icon1SelectedCommand
    {
        get => (Command)GetValue(Icon1SelectedCommandProperty);
        set => SetValue(Icon1SelectedCommandProperty, value);
    }

    public static readonly BindableProperty Icon2SelectedCommandProperty =
               BindableProperty.Create("Icon2SelectedCommand", typeof(Command), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public Command Icon2SelectedCommand
    {
        get => (Command)GetValue(Icon2SelectedCommandProperty);
        set => SetValue(Icon2SelectedCommandProperty, value);
    }

    public static readonly BindableProperty Icon3SelectedCommandProperty =
               BindableProperty.Create("Icon3SelectedCommand", typeof(Command), typeof(SettingsThreeIconsSelectionView), defaultValue: null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

    public Command Icon3SelectedCommand
    {
        get => (Command)GetValue(Icon3SelectedCommandProperty);
        set => SetValue(Icon3SelectedCommandProperty, value);
    }

    /// <summary>
    /// Binds two-way so that a tap pushes the new index back to the bound source. The callback
    /// fires only when the value actually changes, so setting the current index again re-runs
    /// neither the visuals nor a command.
    /// </summary>
    public static readonly BindableProperty IconSelectedProperty =
        BindableProperty.Create("IconSelected", typeof(int), typeof(SettingsThreeIconsSelectionView), defaultValue: 1, propertyChanged: IconSelectedPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    static void IconSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var value = (int)newValue;
        // The callback is static and shared by every instance, so the instance whose property
        // changed is recovered from the bindable argument.
        var control = (SettingsThreeIconsSelectionView)bindable;

        // Visuals are refreshed before the consumer command runs, so the command sees the new
        // background and opacity values already in place.
        control.UpdateIconAttributes();
        // Zero and any value outside 1 to 3 match no case: every icon is drawn unselected and no
        // command runs.
        switch (value)
        {
            case 1:
                if (control.Icon1SelectedCommand != null && control.Icon1SelectedCommand.CanExecute(null))
                    control.Icon1SelectedCommand.Execute(null);
                break;
            case 2:
                if (control.Icon2SelectedCommand != null && control.Icon2SelectedCommand.CanExecute(null))
                    control.Icon2SelectedCommand.Execute(null);
                break;
            case 3:
                if (control.Icon3SelectedCommand != null && control.Icon3SelectedCommand.CanExecute(null))
                    control.Icon3SelectedCommand.Execute(null);
                break;
        }
    }

    public int IconSelected
    {
        get => (int)GetValue(IconSelectedProperty);
        set => SetValue(IconSelectedProperty, value);
    }

    /// <summary>
    /// The default is read from application resources when the type's static fields initialize, so
    /// that resource key must be present by then.
    /// </summary>
    public static readonly BindableProperty SelectionColorProperty =
       BindableProperty.Create("SelectionColor", typeof(Color), typeof(SettingsThreeIconsSelectionView), defaultValue: Application.Current.Resources["DarkButtonHighlightColor"], propertyChanged: (bindable, oldValue, newValue) =>
       {
           var control = (SettingsThreeIconsSelectionView)bindable;
           // Only the visual attributes are refreshed here, so recoloring never re-runs a
           // selection command.
           control.UpdateIconAttributes();
       }, defaultBindingMode: BindingMode.OneWay);

    public Color SelectionColor
    {
        get => (Color)GetValue(SelectionColorProperty);
        set => SetValue(SelectionColorProperty, value);
    }

    /// <summary>
    /// Starts highlighted because IconSelected defaults to 1. The value is read from the same
    /// resource as SelectionColor's default, so the initial state matches what UpdateIconAttributes
    /// would produce.
    /// </summary>
    private Color _icon1BackgroundColor = (Color)Application.Current.Resources["DarkButtonHighlightColor"];
    /// <summary>
    /// Read-only to callers and announced through OnPropertyChanged, so XAML bindings pick up the
    /// results of UpdateIconAttributes. The equality check skips notification when the color is
    /// unchanged.
    /// </summary>
    public Color Icon1BackgroundColor
    {
        get => _icon1BackgroundColor;
        private set
        {
            if (_icon1BackgroundColor == value)
                return;

            _icon1BackgroundColor = value;
            this.OnPropertyChanged();
        }
    }

    private Color _icon2BackgroundColor = Colors.Transparent;
    public Color Icon2BackgroundColor
    {
        get => _icon2BackgroundColor;
        private set
        {
            if (_icon2BackgroundColor == value)
                return;

            _icon2BackgroundColor = value;
            this.OnPropertyChanged();
        }
    }

    private Color _icon3BackgroundColor = Colors.Transparent;
    public Color Icon3BackgroundColor
    {
        get => _icon3BackgroundColor;
        private set
        {
            if (_icon3BackgroundColor == value)
                return;

            _icon3BackgroundColor = value;
            this.OnPropertyChanged();
        }
    }

    #endregion Bindables

	/// <summary>
	/// Backing fields for the internal tap commands; the icon 2 and 3 getters assign them on first
	/// access.
	/// </summary>
	private ICommand _internalIcon1TappedCommand;
    private ICommand _internalIcon2TappedCommand;
    private ICommand _internalIcon3TappedCommand;

	#region Helper functions

	/// <summary>
	/// Derives every per-icon visual from IconSelected and SelectionColor: the selected icon gets
	/// SelectionColor and full opacity, and the others get Transparent and 0.54. For IconSelected
	/// 2, icon 2 is colored at 1.0 while icons 1 and 3 are transparent at 0.54.
	/// </summary>
	private void UpdateIconAttributes()
    {
		this.Icon1BackgroundColor = IconSelected == 1 ? SelectionColor : Colors.Transparent;
		this.Icon2BackgroundColor = IconSelected == 2 ? SelectionColor : Colors.Transparent;
		this.Icon3BackgroundColor = IconSelected == 3 ? SelectionColor : Colors.Transparent;

		// Opacity values go through the bindable properties, so each change notifies the XAML
		// bindings that draw the images.
		this.Icon1ImageOpacity = IconSelected == 1 ? 1.0 : 0.54;
		this.Icon2ImageOpacity = IconSelected == 2 ? 1.0 : 0.54;
		this.Icon3ImageOpacity = IconSelected == 3 ? 1.0 : 0.54;
    }

	#endregion Helper functions
}

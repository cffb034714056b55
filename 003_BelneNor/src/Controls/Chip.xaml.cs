/*
 * A selectable chip view that switches its button image, background color and text color between a
 * selected set and an unselected set. The chip is its own binding context, so bindings resolve
 * against properties such as Text, CurrentBackgroundColor and CurrentTextColor. A click flips
 * IsSelected unless IsSelectable is false, and the IsSelected setter calls UpdateChip, which
 * copies the matching Selected or UnSelected values into the current ones. TappedCommand runs the
 * action given to the second constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace BelneNor.Controls;

public partial class Chip : ContentView
{
	/// <summary>
	/// Holds an image file name; UpdateChip converts it to an ImageSource. Like every bindable
	/// property here, its change callback only invalidates layout and does not reapply the state,
	/// so a new value shows only after IsSelected next changes.
	/// </summary>
	public static readonly BindableProperty SelectedImageProperty = BindableProperty.Create(nameof(SelectedImage), typeof(string), typeof(Chip), "ic_check_white_24dp.png", BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public string SelectedImage
	{
		get { return (string)GetValue(SelectedImageProperty); }
		set { SetValue(SelectedImageProperty, value); OnPropertyChanged(nameof(SelectedImage)); }
	}

	public static readonly BindableProperty UnSelectedImageProperty = BindableProperty.Create(nameof(UnSelectedImage), typeof(string), typeof(Chip), null, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public string UnSelectedImage
	{
		get { return (string)GetValue(UnSelectedImageProperty); }
		set { SetValue(UnSelectedImageProperty, value); OnPropertyChanged(nameof(UnSelectedImage)); }
	}
	/// <summary>
	/// Default colors are read from Application.Current.Resources when the type's static fields
	/// initialize, so that dictionary must already be loaded; a value that is not a Color gives
	/// null through the `as` cast.
	/// </summary>
	public static readonly BindableProperty CurrentBackgroundColorProperty = BindableProperty.Create(nameof(CurrentBackgroundColor), typeof(Color), typeof(Chip), Application.Current.Resources["BorderedButtonUnAccentColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color CurrentBackgroundColor
	{
		get { return (Color)GetValue(CurrentBackgroundColorProperty); }
		set { SetValue(CurrentBackgroundColorProperty, value); OnPropertyChanged(nameof(CurrentBackgroundColor)); }
	}
	public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(Chip), Application.Current.Resources["LightGray54PercentOpacityTextColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color SelectedColor
	{
		get { return (Color)GetValue(SelectedColorProperty); }
		set { SetValue(SelectedColorProperty, value); OnPropertyChanged(nameof(SelectedColor)); }
	}
	public static readonly BindableProperty UnSelectedColorProperty = BindableProperty.Create(nameof(UnSelectedColor), typeof(Color), typeof(Chip), Application.Current.Resources["BorderedButtonUnAccentColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color UnSelectedColor
	{
		get { return (Color)GetValue(UnSelectedColorProperty); }
		set { SetValue(UnSelectedColorProperty, value); OnPropertyChanged(nameof(UnSelectedColor)); }
	}

	public static readonly BindableProperty CurrentTextColorProperty = BindableProperty.Create(nameof(CurrentTextColor), typeof(Color), typeof(Chip), Application.Current.Resources["BlackTextColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color CurrentTextColor
	{
		get { return (Color)GetValue(CurrentTextColorProperty); }
		set { SetValue(CurrentTextColorProperty, value); OnPropertyChanged(nameof(CurrentTextColor)); }
	}
	public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(Chip), Application.Current.Resources["WhiteTextColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color SelectedTextColor
	{
		get { return (Color)GetValue(SelectedTextColorProperty); }
		set { SetValue(SelectedTextColorProperty, value); OnPropertyChanged(nameof(SelectedTextColor)); }
	}
	public static readonly BindableProperty UnSelectedTextColorProperty = BindableProperty.Create(nameof(UnSelectedTextColor), typeof(Color), typeof(Chip), Application.Current.Resources["BlackTextColor"] as Color, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public Color UnSelectedTextColor
	{
		get { return (Color)GetValue(UnSelectedTextColorProperty); }
		set { SetValue(UnSelectedTextColorProperty, value); OnPropertyChanged(nameof(UnSelectedTextColor)); }
	}
    /// <summary>
    /// Null when the parameterless constructor is used, so TappedCommand then does nothing.
    /// </summary>
    private readonly Action<Chip> _tappedAction;

    /// <summary>
    /// A plain field, not bindable. False only blocks clicks in Button_Clicked; setting IsSelected
    /// from code still changes the chip.
    /// </summary>
    bool _isSelectable = true;
    public bool IsSelectable
    {
        get
        {
            return _isSelectable;
        }
        set
        {
            if (_isSelectable != value)
            {
                _isSelectable = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// A plain field, not bindable. The setter ignores equal values, so UpdateChip runs only on a
    /// real change.
    /// </summary>
    private bool _isSelected;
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
				OnPropertyChanged();
				UpdateChip();
			}
		}
	}
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Chip), null, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
	{
		var control = (Chip)bindable;
		control.InvalidateLayout();
	});

	public string Text
	{
		get { return (string)GetValue(TextProperty); }
		set { SetValue(TextProperty, value); OnPropertyChanged(nameof(Text)); }
	}
	private System.Windows.Input.ICommand _tappedCommand;
	public System.Windows.Input.ICommand TappedCommand
	{
		get
		{
			// Built on first read and cached, so every caller gets the same command instance.
			return _tappedCommand ?? (_tappedCommand = new Command(() => { 
                _tappedAction?.Invoke(this);
            }));
		}
	}

	/// <summary>
	/// UpdateChip is not called here, so the first look comes from the property defaults: the
	/// unselected colors match the unselected state.
	/// </summary>
	public Chip()
	{
		InitializeComponent();
		// Binding to itself lets bindings target this control's own properties.
		this.BindingContext = this;
	}
	public Chip(Action<Chip> tappedAction)
	{
		// Stored before InitializeComponent, so the action is in place before any binding can read
		// TappedCommand.
		_tappedAction = tappedAction;
		InitializeComponent();
		this.BindingContext = this;
	}

	/// <summary>
	/// Example: with IsSelected false, a click sets it to true, and the setter copies SelectedColor
	/// into CurrentBackgroundColor and SelectedTextColor into CurrentTextColor; the measure is then
	/// invalidated.
	/// </summary>
	void Button_Clicked(object sender, EventArgs e)
	{
        if (!IsSelectable)
        {
            return;
        }

		IsSelected = !IsSelected;
		
		this.InvalidateMeasure();
	}

	void UpdateChip()
	{
		if (IsSelected)
		{
			// The cast applies the string-to-ImageSource conversion to the file name.
			ChipButton.ImageSource = (ImageSource)SelectedImage;
			CurrentBackgroundColor = SelectedColor;
			CurrentTextColor = SelectedTextColor;
		}
		else
		{
			ChipButton.ImageSource = (ImageSource)UnSelectedImage;
			CurrentBackgroundColor = UnSelectedColor;
			CurrentTextColor = UnSelectedTextColor;
		}
	}
}

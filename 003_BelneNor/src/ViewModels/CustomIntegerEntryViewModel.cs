/*
 * A popup view model for entering an integer between a minimum and a maximum. Each edit to the
 * text re-checks it and swaps the OK button between the dark OK style and the dark cancel style as
 * a visual cue. Pressing OK parses the text again. An out-of-range value is replaced by the
 * nearest bound instead of being saved, and only a valid value raises SavedLengthEvent. Cancel and
 * focus requests reach the view only through events.
 */
namespace BelneNor.ViewModels;

using System;
using System.Windows.Input;

public class CustomIntegerEntryViewModel : PopupMessageViewModel
{
    private Style _okButtonStyle;

    /// <summary>
    /// Need reference to the entry field
    /// </summary>
    public Entry EntryField;

    public event EventHandler<int> SavedLengthEvent;
    public event EventHandler CancelEvent;
    public event EventHandler FocusEntryEvent;

    private string _customValue;
    public Button OkButton { get; set; }

    public CustomIntegerEntryViewModel(int minAllowedValue,
                                        int maxAllowedValue,
                                        int customValue, string caption)
    {
        // The bounds are assigned before CustomValue because the CustomValue setter compares
        // against them to choose the initial OK style.
        Caption = caption;
        MinimumAllowedValue = minAllowedValue;
        MaximumAllowedValue = maxAllowedValue;
        CustomValue = customValue.ToString();

        this.OkCommand = new Command(this.OKButton_OnClicked);
        this.CancelCommand = new Command(() =>
        {
            this.CancelEvent?.Invoke(this, EventArgs.Empty);
        });
    }

    public string Caption { get; }

    public Style OKButtonStyle
    {
        get => _okButtonStyle;
        set
        {
            if (_okButtonStyle != value)
            {
                _okButtonStyle = value;
                OnPropertyChanged(nameof(OKButtonStyle));
            }
        }
    }

    public int MinimumAllowedValue { get; }
    public int MaximumAllowedValue { get; }

    public string CustomValue
    {
        get => _customValue;
        set
        {
            // Returning early on unchanged text skips both the change notification and the style
            // re-check.
            if (value.Equals(_customValue))
            {
                return;
            }

            _customValue = value;
            OnPropertyChanged(nameof(CustomValue));

            if(string.IsNullOrWhiteSpace(_customValue) || string.Equals(".", _customValue))
            {
                OKButtonStyle = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style;
                return;
            }

            try
            {
                // The range check parses as a double, so text with a decimal part can get the OK
                // style even though the OK handler parses it as an integer.
                double d = System.Convert.ToDouble(_customValue);
                if (d >= MinimumAllowedValue && d <= MaximumAllowedValue)
                {
                    OKButtonStyle = Application.Current.Resources["DarkModalOkButtonStyle"] as Style;
                }
                else
                {
                    OKButtonStyle = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style;
                }

            }
            catch
            {
                OKButtonStyle = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style;
            }
        }
    }

    public ICommand OkCommand { get; }
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Set Focus to the entry view.
    /// </summary>
    public void SetFocus()
    {
        this.FocusEntryEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Validates and either clamps or saves; nothing happens on blank text, a lone "." or text that
    /// Convert.ToInt32 cannot parse, such as "2.5".
    /// </summary>
    private void OKButton_OnClicked()
    {
        // We don't allow empty entry - that doesn't make any sense.
        if (string.IsNullOrWhiteSpace(CustomValue) || string.Equals(".", CustomValue))
        {
            return;
        }

        int d;
        try
        {
            d = System.Convert.ToInt32(CustomValue);
        }
        catch
        {
            return;
        }

        // Clamping only rewrites the text, so with a minimum of 1 and a maximum of 10, entering
        // "25" turns the text into "10" and the user must press OK again to save 10.
        if (d < MinimumAllowedValue)
        {
            CustomValue = MinimumAllowedValue.ToString();
            return;
        }

        if (d > MaximumAllowedValue)
        {
            CustomValue = MaximumAllowedValue.ToString();
            return;
        }

        // Raised only for a parsed value inside the inclusive range.
        this.SavedLengthEvent?.Invoke(this, d);
    }
}

/*
 * A popup view model for entering a length that is shown in the user's unit of measure but stored
 * and bounded in inches. The text is seeded from the default length in inches and formatted with
 * three decimals for inches. Each edit converts the text to inches when the unit is not inches,
 * checks it against the bounds and sets the OK button style. OK repeats the parse, replaces an
 * out-of-range entry with the rounded bound, and raises SavedLengthEvent with inches only for an
 * in-range value. The entry field can be limited to integer input by attaching a behavior.
 */
using System.Windows.Input;
using BelneNor.Behaviors;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;

namespace BelneNor.ViewModels;

/// <summary>
/// Provides the ability get user text input in mm
/// </summary>
public class CustomLengthViewModel : PopupMessageViewModel
{
	private Style _okButtonStyle;
	public Button OkButton { get; set; }

	public EntryEx EntryField = new EntryEx();

    public event EventHandler<double> SavedLengthEvent;
    public event EventHandler CancelEvent;
    public event EventHandler FocusEntryEvent;

    private string _customLength;

    /// <summary>
    /// This short form passes false for integer-only input, overriding that parameter's true
    /// default, and allows negative numbers and insignificant zeros.
    /// </summary>
    public CustomLengthViewModel(double minLengthInInches, double maxLengthInInches, double defaultLengthInInches, string caption)
	: this(minLengthInInches, maxLengthInInches, defaultLengthInInches, caption, false, true, true){
    }

    public CustomLengthViewModel(double minAllowedValueInInches, double maxAllowedValueInInches, double customLength, string caption,
        bool isRestrictedToIntegerInput = true, bool allowNegativeNumbers = true, bool showInsignificantZeros = true)
    {
		Caption = caption;
		// The bounds and ShowInsignificantZeros are set before CustomLength, because the
		// formatting call uses ShowInsignificantZeros and the CustomLength setter checks the
		// bounds to pick the initial OK style.
		MinimumAllowedValueInInches = minAllowedValueInInches;
		MaximumAllowedValueInInches = maxAllowedValueInInches;
        ShowInsignificantZeros = showInsignificantZeros;
		CustomLength = customLength.InchesToUnitOfMeasurementString(numberOfDigitsAfterDecimalForInches: 3, showInsignificantZeros:ShowInsignificantZeros);

		OkCommand = new Command(OKButton_OnClicked);
		CancelCommand = new Command(() =>
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
		});
        // The restriction lives in a behavior on EntryField, so it only affects the view if that
        // EntryEx instance is the one placed on screen.
        if (isRestrictedToIntegerInput)
            EntryField.Behaviors.Add(new IntegerNumberBehavior{AllowNegativeNumber = allowNegativeNumbers});
    }

    private void OKButton_OnClicked()
    {
        // We don't allow empty entry.
        if (string.IsNullOrWhiteSpace(CustomLength) || string.Equals(".", CustomLength))
        {
            return;
        }

        double d;
        try
        {
            // The text is parsed in the displayed unit, and when the unit is not inches it is
            // converted to inches before the comparison; a parse or conversion failure leaves the
            // dialog unchanged.
            d = System.Convert.ToDouble(CustomLength);

            if (!AppSettings.IsUnitOfMeasureInInches)
            {
                d = d.MMToInches();
            }
        }
        catch
        {
            return;
        }

        if (d < MinimumAllowedValueInInches)
        {
            // Rounds to three decimals away from zero before formatting, so a minimum of 1.0625
            // inches is shown as 1.063 in inch mode.
            double minValueRounded = Math.Round(MinimumAllowedValueInInches, 3, MidpointRounding.AwayFromZero);
            CustomLength = minValueRounded.InchesToUnitOfMeasurementString(numberOfDigitsAfterDecimalForInches: 3, showInsignificantZeros:ShowInsignificantZeros);
            return;
        }

        if (d > MaximumAllowedValueInInches)
        {
            // We need to round DOWN here because if we round up, say,
            // for example, going from 65.04172639 to 65.042, NICE will
            // accept this value temporarily, but it will cause NICE to
            // freeze.. and when you try to reconnect .PMS files won't
            // appear 
            var maxValueRounded = MaximumAllowedValueInInches.RoundDown(3);
            // As with the minimum, only the text changes and nothing is saved, so the user must
            // confirm the clamped value with a second OK.
            CustomLength = maxValueRounded.InchesToUnitOfMeasurementString(numberOfDigitsAfterDecimalForInches: 3, showInsignificantZeros:ShowInsignificantZeros);
            return;
        }
        // The event always carries inches, whatever unit the user typed in.
        this.SavedLengthEvent?.Invoke(this, d);
    }

    /// <summary>
    /// The view subscribes to FocusEntryEvent and moves focus itself, since the view model holds no
    /// focus logic.
    /// </summary>
    public void SetFocus()
    {
        this.FocusEntryEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Caption of entry field.
    /// </summary>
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

    public double MinimumAllowedValueInInches { get; }
    public double MaximumAllowedValueInInches { get; }

    public string CustomLength
	{
		get => _customLength;
		set
		{
			// Identical text skips both the notification and the style update.
			if (value.Equals(_customLength))
			{
				return;
			}
			_customLength = value;
            OnPropertyChanged(nameof(CustomLength));

            // Blank text or a lone "." always gets the cancel style, matching the inputs the OK
            // handler ignores.
            if(string.IsNullOrWhiteSpace(_customLength) || string.Equals(".", _customLength))
            {
                OKButtonStyle = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style;
                return;
            }
            try
            {
                double d = System.Convert.ToDouble(_customLength);

                if (!AppSettings.IsUnitOfMeasureInInches)
                {
                    d = d.MMToInches();
                }

                // The bounds are inclusive, using the same inches conversion as the OK handler, so
                // the OK style appears exactly for values that handler will save.
                if (d >= MinimumAllowedValueInInches && d <= MaximumAllowedValueInInches)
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
		
	/// <summary>
	/// Read when the text is formatted in the constructor and when a bound is written back, so a
	/// later change affects only later clamped values.
	/// </summary>
	public bool ShowInsignificantZeros { get; set; }

    public ICommand OkCommand { get; }
	public ICommand CancelCommand { get; }
}

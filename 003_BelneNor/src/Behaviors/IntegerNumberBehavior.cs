using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;

public class IntegerNumberBehavior : Behavior<Entry>
{
    public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
    "Minimum",
    typeof(int),
    typeof(IntegerNumberBehavior),
    int.MinValue);

    public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
    "Maximum",
    typeof(int),
    typeof(IntegerNumberBehavior),
    int.MaxValue);

    public static readonly BindableProperty AllowNegativeNumberProperty = BindableProperty.Create(
    "AllowNegativeNumber",
    typeof(bool),
    typeof(IntegerNumberBehavior),
    true);

    public static readonly BindableProperty RequireNumericInputProperty = BindableProperty.Create(
    "RequireNumericInput",
    typeof(bool),
    typeof(IntegerNumberBehavior),
    false);

    public static readonly BindableProperty KeepLeadingZerosProperty = BindableProperty.Create(
    "KeepLeadingZeros",
    typeof(bool),
    typeof(IntegerNumberBehavior),
    false);

    public int Minimum
    {
        get => (int)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public int Maximum
    {
        get => (int)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public bool AllowNegativeNumber
    {
        get => (bool)GetValue(AllowNegativeNumberProperty);
        set => SetValue(AllowNegativeNumberProperty, value);
    }

    public bool RequireNumericInput
    {
        get => (bool)GetValue(RequireNumericInputProperty);
        set => SetValue(RequireNumericInputProperty, value);
    }

    public bool KeepLeadingZeros
    {
        get => (bool)GetValue(KeepLeadingZerosProperty);
        set => SetValue(KeepLeadingZerosProperty, value);
    }

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        entry.TextChanged += OnEntryTextChanged;

        entry.Unfocused += OnEntryUnFocused;
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnEntryTextChanged;
        entry.Unfocused -= OnEntryUnFocused;
        base.OnDetachingFrom(entry);
    }

    void OnEntryTextChanged(object? sender, TextChangedEventArgs e)
    {
        // watch regular values
        if (!string.IsNullOrEmpty(e.NewTextValue)) {
            // AllowNegativeNumber only decides whether a lone "-" is kept while typing; negative
            // values still pass whenever Minimum permits. Anything else must parse and be able to
            // grow, digit by digit, into a number within Minimum..Maximum, or the previous text is
            // restored; the whole range is checked when the entry loses focus.
            if (AllowNegativeNumber && !IsStartOfNegativeNumber(e.NewTextValue) && !IsStartOfValidIntegerNumber(e.NewTextValue)) {
                ((Entry)sender!).Text = e.OldTextValue; // revert the text as the new input value is invalid
            }
            else if (!AllowNegativeNumber && !IsStartOfValidIntegerNumber(e.NewTextValue)) {
                ((Entry)sender!).Text = e.OldTextValue; // revert the text as the new input value is invalid
            }
        }
    }

    void OnEntryUnFocused(object? sender, FocusEventArgs e)
    {
        var entry = (Entry)sender!;
        var value = entry.Text;

        // When input is required, an empty field stays empty rather than being filled with
        // Minimum.
        if (string.IsNullOrEmpty(value) && RequireNumericInput) {
            return;
        }

        // Empty or invalid text falls back to Minimum. For example, "" with Minimum 1 becomes "1".
        if (string.IsNullOrEmpty(value) || !IsValidIntegerNumber(value)) {
            entry.Text = Minimum.ToString();
        }
        else if (KeepLeadingZeros) {
            // Counts the zeros before the first other digit or the last digit, skips a leading "-" when negatives
            // are allowed. For example, "007" gives 2, int.Parse gives 7, and the result is "00" +
            // "7" = "007".
            int leadingZerosCount = 0;

            for (int i = 0; i < value.Length; i++) {
                if (!(i == 0 && AllowNegativeNumber && value[i] == '-')) {
                    if (value[i] == '0' && i < value.Length - 1) {
                        leadingZerosCount += 1;
                    }
                    else {
                        break;
                    }
                }
            }

            var number = int.Parse(value);
            entry.Text = (number < 0 ? "-" : "") + new string('0', leadingZerosCount) + number.ToString().TrimStart('-');
        }
        else {
            // Normalises text already known to be valid. For example, "0042" becomes "42".
            entry.Text = int.Parse(value).ToString();
        }
    }

    static bool IsStartOfNegativeNumber(string text)
    {
        return text == "-";
    }

    bool IsStartOfValidIntegerNumber(string text)
    {
        // A number typed digit by digit only moves away from zero, so only the bound on its side
        // of zero is checked. For example, with Minimum 10, "1" is kept on the way to "12".
        return int.TryParse(text, out int value) && (value < 0 ? value >= Minimum : value <= Maximum);
    }

    bool IsValidIntegerNumber(string text)
    {
        // Non-integer or overflowing text fails TryParse and counts as invalid.
        return int.TryParse(text, out int value) && value >= Minimum && value <= Maximum;
    }
}

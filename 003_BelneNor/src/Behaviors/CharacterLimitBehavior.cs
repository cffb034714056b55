/*
 * Keeps an Entry's text to at most Maximum characters by cutting it back on every text change;
 * empty or null text is left as it is.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;

public class CharacterLimitBehavior : Behavior<Entry>
{
    /// <summary>
    /// Registered under the name "Maximum"; the default int.MaxValue leaves text effectively uncut.
    /// </summary>
    public static readonly BindableProperty MaximumLengthProperty = BindableProperty.Create(
    "Maximum",
    typeof(int),
    typeof(CharacterLimitBehavior),
    int.MaxValue);

    public int Maximum
    {
        get => (int)GetValue(MaximumLengthProperty);
        set => SetValue(MaximumLengthProperty, value);
    }

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        entry.TextChanged += OnEntryTextChanged;
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnEntryTextChanged;
        base.OnDetachingFrom(entry);
    }

    void OnEntryTextChanged(object? sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender!;

        // if it is not empty
        if (!string.IsNullOrEmpty(e.NewTextValue)) {
            if (e.NewTextValue.Length > Maximum) {
                // For example, with Maximum 5, typing "abcdef" sets the text to "abcde", which
                // raises TextChanged again with text that now fits.
                entry.Text = e.NewTextValue[..Maximum]; // truncate the input to the required size
            }
            else {
                entry.Text = e.NewTextValue;
            }
        }
    }
}

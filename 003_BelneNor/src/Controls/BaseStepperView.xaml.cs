/*
 * A stepper control that moves through the values in ItemsSource by index. The increment and
 * decrement handlers step SelectedIndex by one, keep it inside the list and assign Value, whose
 * setter hides a button when Value reaches MinimumValue or MaximumValue.
 * Handle_SelectedIndexChanged reads the index from the sending Picker and takes the matching item
 * as the new value. When that value differs from _oldValue, it raises ValueChanged on a
 * thread-pool task and announces Value and SelectedIndex. The button handlers record the pre-step
 * value in _oldValue, which the picker handler then compares against.
 */
using System.Collections.ObjectModel;

namespace BelneNor.Controls;

public partial class BaseStepperView : Grid
{
    public static readonly BindableProperty MaximumProperty =
        BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(BaseStepperView));

    public static readonly BindableProperty MinimumProperty =
        BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(BaseStepperView));

    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(double), typeof(BaseStepperView));

    public static readonly BindableProperty IncrementProperty =
        BindableProperty.Create(nameof(Increment), typeof(double), typeof(BaseStepperView));

    public static readonly BindableProperty PropertyIconProperty =
        BindableProperty.Create(nameof(PropertyIcon), typeof(string), typeof(BaseStepperView));

    public static readonly BindableProperty PropertyTitleProperty =
        BindableProperty.Create(nameof(PropertyTitle), typeof(string), typeof(BaseStepperView));

    public static readonly BindableProperty DecrementIconProperty =
        BindableProperty.Create(nameof(DecrementIcon), typeof(string), typeof(BaseStepperView));

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<double>), typeof(BaseStepperView));

    public static readonly BindableProperty IncrementIconProperty =
        BindableProperty.Create(nameof(IncrementIcon), typeof(string), typeof(BaseStepperView));
    
    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BaseStepperView));
    
    /// <summary>
    /// Holds the value from before the last button step, or the last value reported. It is compared
    /// with _newValue to decide whether to notify.
    /// </summary>
    private double _oldValue;
    /// <summary>
    /// The candidate value compared with _oldValue. DecrementValue sets it, and so does the picker
    /// handler from the picker's index; an out-of-range index leaves the previous candidate to be
    /// compared again.
    /// </summary>
    private double _newValue;
    /// <summary>
    /// Backing delegate for ValueChanged; the explicit accessors let the picker handler invoke it
    /// directly from a task.
    /// </summary>
    private EventHandler<ValueChangedEventArgs> _valueChangedEvent;

    public BaseStepperView()
    {
        InitializeComponent();
        // Bindings in the XAML resolve against this control's own properties.
        BindingContext = this;
        DataPicker.BindingContext = this;
    }

    public BaseStepperView(double min, double max, double val, double increment) : this()
    {
        // Checked before Math.Clamp, which throws when its minimum exceeds its maximum.
        if (min > max)
            throw new ArgumentOutOfRangeException(nameof(min));

        // The bounds are set before Value so its setter compares against the new limits when
        // hiding buttons.
        MaximumValue = max;
        MinimumValue = min;
        Value = Math.Clamp(val, min, max);
        Increment = increment;
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double MinimumValue
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set
        {
            // A binding that writes ValueProperty calls SetValue directly and skips this setter,
            // so button visibility follows only assignments made through this property.
            SetValue(ValueProperty, value);

            // At or past a bound, the matching button gets opacity 0.
            DecrementButton.Opacity = value <= MinimumValue ? 0 : 100;
            IncrementButton.Opacity = value >= MaximumValue ? 0 : 100;
        }
    }

    public double Increment
    {
        get => (double)GetValue(IncrementProperty);
        set => SetValue(IncrementProperty, value);
    }

    public event EventHandler<ValueChangedEventArgs> ValueChanged
    {
        add => _valueChangedEvent += value;
        remove => _valueChangedEvent -= value;
    }
    
    public string PropertyIcon
    {
        get => (string)GetValue(PropertyIconProperty);
        set => SetValue(PropertyIconProperty, value);
    }

    public string PropertyTitle
    {
        get => (string)GetValue(PropertyTitleProperty);
        set => SetValue(PropertyTitleProperty, value);
    }

    public string DecrementIcon
    {
        get => (string)GetValue(DecrementIconProperty);
        set => SetValue(DecrementIconProperty, value);
    }

    public ObservableCollection<double> ItemsSource
    {
        get => (ObservableCollection<double>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public string IncrementIcon
    {
        get => (string)GetValue(IncrementIconProperty);
        set => SetValue(IncrementIconProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }
    
    private void IncrementValue(object sender, EventArgs e)
    {
        if (ItemsSource == null || ItemsSource.Count == 0)
            return;

        // A negative index, such as a picker's -1 for no selection, counts as 0; with items [1, 2,
        // 3] and index -1, the step lands on index 1, value 2.
        int selectedIndex = SelectedIndex < 0 ? 0 : SelectedIndex;
        // The pre-step value is recorded for Handle_SelectedIndexChanged to compare against.
        _oldValue = Value;

        if (selectedIndex >= ItemsSource.Count)
            selectedIndex = ItemsSource.Count - 1;
        else
            selectedIndex = selectedIndex + 1;

        // Stepping past the last item is pulled back: with three items and index 2, the index
        // becomes 3 and then 2 again, so Value stays on the last item.
        if (selectedIndex >= ItemsSource.Count)
            selectedIndex = ItemsSource.Count - 1;

        var newValue = ItemsSource.ElementAt(selectedIndex);

        Value = newValue;
        SelectedIndex = selectedIndex;
    }

    private void DecrementValue(object sender, EventArgs e)
    {
        if (ItemsSource == null || ItemsSource.Count == 0)
            return;

        int selectedIndex = SelectedIndex < 0 ? 0 : SelectedIndex;
        _oldValue = Value;

        if (selectedIndex < 0)
            return;
        
        if (selectedIndex >= ItemsSource.Count)
            selectedIndex = ItemsSource.Count - 1;
        else
            selectedIndex = selectedIndex - 1;

        // From index 0 the step gives -1, which is raised back to 0, so the first item stays
        // selected.
        if (selectedIndex < 0)
            selectedIndex = 0;

        var newValue = ItemsSource.ElementAt(selectedIndex);

        // An item below MinimumValue is replaced by MinimumValue, while SelectedIndex still points
        // at that item.
        if (newValue < MinimumValue)
            newValue = MinimumValue;

        _newValue = newValue;
        Value = _newValue;
        SelectedIndex = selectedIndex;
    }

    private void Handle_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (sender is not Picker picker)
            return;

        var selectedIndex = picker.SelectedIndex;

        if (ItemsSource == null)
            return;

        if (ItemsSource.Count == 0)
            return;

        // An out-of-range index leaves _newValue as it was.
        if (selectedIndex >= 0 && ItemsSource.Count > selectedIndex)
            _newValue = ItemsSource.ElementAtOrDefault(selectedIndex);

        // Listeners are notified only when the new value differs from the value captured before
        // the last button step or the last value reported.
        if (Math.Abs(_newValue - _oldValue) > 0)
        {
            // Locals are captured so the task reports this pair even if the fields change before
            // it runs. _oldValue is advanced first so the same selection does not notify twice.
            var oldValue = _oldValue;
            var newValue = _newValue;
            _oldValue = newValue;
            // Handlers run on a thread-pool thread rather than the caller's, and may run after the
            // property notifications below.
            Task.Run(() =>
            {
                _valueChangedEvent?.Invoke(sender, new ValueChangedEventArgs(oldValue, newValue));
            });

            // Raised on the calling thread so bindings to Value and SelectedIndex refresh.
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(SelectedIndex));
        }
    }
}

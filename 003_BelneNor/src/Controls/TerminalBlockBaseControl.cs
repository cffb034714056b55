using System.Windows.Input;

namespace BelneNor.Controls;

/// <summary>
/// Base read-only control used to represent single unit of terminal block length information.
/// </summary>
public abstract class TerminalBlockBaseControl : Border
{
    private ICommand? _pitchTappedCommand;
    private double _baseControlSizeInScreenDots = 48;

    /// <summary>
    /// Defines the <see cref="Pitch"/> property.
    /// </summary>
    public static readonly BindableProperty PitchProperty =
        BindableProperty.Create(nameof(Pitch), typeof(double), typeof(TerminalBlockBaseControl), _defaultPitch, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue)=>
        {
            var terminalBlockControl = (TerminalBlockBaseControl)bindable;
            // Size scales linearly with pitch against the fixed reference pitch: with a base of
            // 48, a pitch of 0.30 gives 0.30 / 0.15 * 48 = 96 dots, and a pitch of 0 gives 0.
            terminalBlockControl.UpdateSizeOnPitchChange((double)newValue / _defaultPitch * terminalBlockControl.BaseControlSizeInScreenDots);
            // Fires only when the bindable value actually changes, so assigning the same pitch
            // raises no event and causes no resize.
            terminalBlockControl.PitchChangedEvent?.Invoke(bindable, new PitchChangedEventArgs((double)oldValue, (double)newValue));
        });

    /// <summary>
    /// Event that is raised when value of <see cref="Pitch"/> is changed.
    /// </summary>
    public event EventHandler<PitchChangedEventArgs>? PitchChangedEvent;

    /// <summary>
    /// Event that is raised when <see cref="PitchTappedCommand"/> is executed.
    /// </summary>
    public event EventHandler? PitchTappedEvent;

    /// <summary>
    /// Gets pitch tapped command.
    /// </summary>
    public ICommand PitchTappedCommand =>
        _pitchTappedCommand ??= new Command(() => PitchTappedEvent?.Invoke(this, EventArgs.Empty));

    /// <summary>
    /// Gets or sets size of control 
    /// </summary>
    public double BaseControlSizeInScreenDots
    {
        get => _baseControlSizeInScreenDots;
        set
        {
            if (_baseControlSizeInScreenDots == value)
            {
                return;
            }

            _baseControlSizeInScreenDots = value;
            // Reapplies the current pitch against the new base so the control resizes at once
            // rather than waiting for the next pitch change.
            UpdateSizeOnPitchChange(Pitch / _defaultPitch * _baseControlSizeInScreenDots);
            OnPropertyChanged(nameof(BaseControlSizeInScreenDots));
        }
    }

    /// <summary>
    /// Gets or sets pitch value.
    /// </summary>
    public double Pitch
    {
        get => (double)GetValue(PitchProperty);
        set => SetValue(PitchProperty, value);
    }

    /// <summary>
    /// Reference pitch at which a block is exactly BaseControlSizeInScreenDots long; it also equals
    /// the default value of PitchProperty.
    /// </summary>
    private const double _defaultPitch = 0.15;

    /// <summary>
    /// Updates size of control.
    /// </summary>
    /// <param name="newSizeInScreenDots">New size of control.</param>
    protected abstract void UpdateSizeOnPitchChange(double newSizeInScreenDots);

    /// <summary>
    /// Pitch changed event arguments.
    /// </summary>
    public class PitchChangedEventArgs
    {
        /// <summary>
        /// Gets the pitch value before it was changed.
        /// </summary>
        public double OldValue { get; }

        /// <summary>
        /// Gets the pitch value after it has been changed.
        /// </summary>
        public double NewValue { get; }

        public PitchChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}

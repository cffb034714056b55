/*
 * A settings row whose switch exposes its state through the bindable IsToggled property and
 * forwards each toggle to an optional command. Switch_OnToggled handles the switch's Toggled event
 * and passes the ToggledEventArgs to the command as its parameter.
 */
using System.Windows.Input;

namespace BelneNor.Templates;

/// <summary>
/// Settings row with a switch on its right; the switch's state is IsToggled (two-way), and every toggle
/// runs SwitchToggledCommand with the switch's ToggledEventArgs.
/// </summary>
public partial class SettingsSwitchView : SettingsViewBase
{
    /// <summary>
    /// Two-way by default, so a binding to a view-model bool is updated when the user flips the
    /// switch, with no Mode set in XAML.
    /// </summary>
    public static readonly BindableProperty IsToggledProperty =
        BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SettingsSwitchView), false, BindingMode.TwoWay);

    public static readonly BindableProperty SwitchToggledCommandProperty =
        BindableProperty.Create(nameof(SwitchToggledCommand), typeof(ICommand), typeof(SettingsSwitchView));

    /// <summary>
    /// Lets UI tests find the inner switch apart from the row itself.
    /// </summary>
    public static readonly BindableProperty SwitchAutomationIdProperty =
        BindableProperty.Create(nameof(SwitchAutomationId), typeof(string), typeof(SettingsSwitchView));

    public bool IsToggled
    {
        get => (bool)GetValue(IsToggledProperty);
        set => SetValue(IsToggledProperty, value);
    }

    public ICommand SwitchToggledCommand
    {
        get => (ICommand)GetValue(SwitchToggledCommandProperty);
        set => SetValue(SwitchToggledCommandProperty, value);
    }

    public string SwitchAutomationId
    {
        get => (string)GetValue(SwitchAutomationIdProperty);
        set => SetValue(SwitchAutomationIdProperty, value);
    }

    public SettingsSwitchView()
    {
        InitializeComponent();
    }

    private void Switch_OnToggled(object sender, ToggledEventArgs e)
    {
        // The command runs only when it is set and its CanExecute accepts the same
        // ToggledEventArgs; otherwise this handler does nothing.
        if (SwitchToggledCommand is not null && SwitchToggledCommand.CanExecute(e))
            SwitchToggledCommand.Execute(e);
    }
}

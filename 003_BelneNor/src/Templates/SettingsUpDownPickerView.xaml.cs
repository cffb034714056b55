/*
 * Provides a settings row that pairs a picker with up and down buttons and exposes their
 * visibility, commands, automation ids, items, selection, width and style as bindable properties.
 * All bindings are one-way, so selection flows inward through PickerSelectedItem, which is mapped
 * to an index on the picker, and flows outward only by running PickerSelectedIndexChangedCommand
 * with the picker's current index. PickerItems must be set before PickerSelectedItem for the item
 * to be applied.
 */
using System.Collections;
using System.Windows.Input;

namespace BelneNor.Templates;

public partial class SettingsUpDownPickerView : SettingsViewBase
{
    /// <summary>
    /// Both buttons default to visible; the up and down commands and automation ids default to
    /// null.
    /// </summary>
    public static readonly new BindableProperty IsUpButtonVisibleProperty =
        BindableProperty.Create(nameof(IsUpButtonVisible), typeof(bool), typeof(SettingsUpDownPickerView), true,
            BindingMode.OneWay);

    public static readonly new BindableProperty UpTappedCommandProperty =
        BindableProperty.Create(nameof(UpTappedCommand), typeof(ICommand), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    public static readonly new BindableProperty UpAutomationIdProperty =
        BindableProperty.Create(nameof(UpAutomationId), typeof(string), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    public static readonly new BindableProperty IsDownButtonVisibleProperty =
        BindableProperty.Create(nameof(IsDownButtonVisible), typeof(bool), typeof(SettingsUpDownPickerView), true,
            BindingMode.OneWay);

    public static readonly new BindableProperty DownTappedCommandProperty =
        BindableProperty.Create(nameof(DownTappedCommand), typeof(ICommand), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    public static readonly new BindableProperty DownAutomationIdProperty =
        BindableProperty.Create(nameof(DownAutomationId), typeof(string), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    public static readonly new BindableProperty PickerItemsProperty =
        BindableProperty.Create(nameof(PickerItems), typeof(IList), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    /// <summary>
    /// The default of -1 means no selection.
    /// </summary>
    public static readonly new BindableProperty PickerSelectedIndexProperty =
        BindableProperty.Create(nameof(PickerSelectedIndex), typeof(int), typeof(SettingsUpDownPickerView), -1,
            BindingMode.OneWay);

    public static readonly new BindableProperty PickerSelectedIndexChangedCommandProperty =
        BindableProperty.Create(nameof(PickerSelectedIndexChangedCommand), typeof(ICommand),
            typeof(SettingsUpDownPickerView), default, BindingMode.OneWay);

    /// <summary>
    /// Changing the selected item re-runs the index lookup in OnPickerSelectedItemChanged.
    /// </summary>
    public static readonly new BindableProperty PickerSelectedItemProperty =
        BindableProperty.Create(nameof(PickerSelectedItem), typeof(object), typeof(SettingsPickerView), default,
            BindingMode.OneWay, propertyChanged: OnPickerSelectedItemChanged);

    /// <summary>
    /// Default width is 50 device-independent units.
    /// </summary>
    public static readonly new BindableProperty PickerWidthRequestProperty =
        BindableProperty.Create(nameof(PickerWidthRequest), typeof(double), typeof(SettingsUpDownPickerView), 50d,
            BindingMode.OneWay);

    /// <summary>
    /// The default-value creator reads the "DefaultPickerStyle" entry from application resources
    /// when the default is first needed, so that key must exist there by then or the resource
    /// indexer throws.
    /// </summary>
    public static readonly new BindableProperty PickerStyleProperty = BindableProperty.Create(
        nameof(PickerStyle), typeof(Style), typeof(SettingsUpDownPickerView), null, BindingMode.OneWay,
        null, null, null, null, bindable => (Style)Application.Current.Resources["DefaultPickerStyle"]);


    public static readonly new BindableProperty PickerAutomationIdProperty =
        BindableProperty.Create(nameof(PickerAutomationId), typeof(string), typeof(SettingsUpDownPickerView), default,
            BindingMode.OneWay);

    public new bool IsUpButtonVisible
    {
        get => (bool)GetValue(IsUpButtonVisibleProperty);
        set => SetValue(IsUpButtonVisibleProperty, value);
    }

    public new ICommand UpTappedCommand
    {
        get => (ICommand)GetValue(UpTappedCommandProperty);
        set => SetValue(UpTappedCommandProperty, value);
    }

    public new string UpAutomationId
    {
        get => (string)GetValue(UpAutomationIdProperty);
        set => SetValue(UpAutomationIdProperty, value);
    }

    public new bool IsDownButtonVisible
    {
        get => (bool)GetValue(IsDownButtonVisibleProperty);
        set => SetValue(IsDownButtonVisibleProperty, value);
    }

    public new ICommand DownTappedCommand
    {
        get => (ICommand)GetValue(DownTappedCommandProperty);
        set => SetValue(DownTappedCommandProperty, value);
    }

    public new string DownAutomationId
    {
        get => (string)GetValue(DownAutomationIdProperty);
        set => SetValue(DownAutomationIdProperty, value);
    }

    public new IList PickerItems
    {
        get => (IList)GetValue(PickerItemsProperty);
        set => SetValue(PickerItemsProperty, value);
    }

    public new int PickerSelectedIndex
    {
        get => (int)GetValue(PickerSelectedIndexProperty);
        set => SetValue(PickerSelectedIndexProperty, value);
    }

    public new ICommand PickerSelectedIndexChangedCommand
    {
        get => (ICommand)GetValue(PickerSelectedIndexChangedCommandProperty);
        set => SetValue(PickerSelectedIndexChangedCommandProperty, value);
    }

    public new object PickerSelectedItem
    {
        get => GetValue(PickerSelectedItemProperty);
        set => SetValue(PickerSelectedItemProperty, value);
    }

    public new double PickerWidthRequest
    {
        get => (double)GetValue(PickerWidthRequestProperty);
        set => SetValue(PickerWidthRequestProperty, value);
    }

    public new Style PickerStyle
    {
        get => (Style)GetValue(PickerStyleProperty);
        set => SetValue(PickerStyleProperty, value);
    }

    public new string PickerAutomationId
    {
        get => (string)GetValue(PickerAutomationIdProperty);
        set => SetValue(PickerAutomationIdProperty, value);
    }

    /// <summary>
    /// InitializeComponent builds the XAML tree and assigns PickerControl, which SetFocusToPicker
    /// and both handlers below depend on.
    /// </summary>
    public SettingsUpDownPickerView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moves input focus to the inner picker so callers can direct the user to it.
    /// </summary>
    public void SetFocusToPicker()
    {
        PickerControl.Focus();
    }

    /// <summary>
    /// CanExecute is checked with null, while Execute receives the picker's SelectedIndex as a
    /// boxed int, so the command sees -1 when the selection is cleared.
    /// </summary>
    private void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
    {
        if (PickerSelectedIndexChangedCommand is not null && PickerSelectedIndexChangedCommand.CanExecute(null))
            PickerSelectedIndexChangedCommand.Execute(PickerControl.SelectedIndex);
    }

    /// <summary>
    /// Converts the bound item into a position in PickerItems and pushes it to the picker, since
    /// the binding is one-way and the picker is driven by index here.
    /// </summary>
    private static void OnPickerSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        // Ignores any other bindable object type.
        if (bindable is not SettingsUpDownPickerView self)
            return;

        // Without items there is nothing to look up, so the new item is dropped and is not
        // re-applied when PickerItems is set later.
        if (self.PickerItems is null)
            return;

        // With items ["A", "B", "C"], selecting "B" gives index 1; null, or an item absent from
        // the list, gives -1 and clears the picker's selection.
        var index = newvalue == null ? -1 : self.PickerItems.IndexOf(newvalue);
        self.PickerControl.SelectedIndex = index;
    }
}

/*
 * Presents a settings row built around a picker, exposing its items, selection, width and
 * automation id as bindable properties. Selection flows both ways. When the picker's index
 * changes, the handler passes the new index to a bound command. When PickerSelectedItem changes,
 * its position in PickerItems is written back to the picker. PickerItems must be set before
 * PickerSelectedItem for that write-back to take effect.
 */
using System.Collections;
using System.Windows.Input;

namespace BelneNor.Templates;

public partial class SettingsPickerView : SettingsViewBase
{
    public static readonly BindableProperty PickerItemsProperty = BindableProperty.Create(nameof(PickerItems), typeof(IList), typeof(SettingsPickerView));

    public IList PickerItems
    {
        get => (IList)GetValue(PickerItemsProperty);
        set => SetValue(PickerItemsProperty, value);
    }

    /// <summary>
    /// Defaults to -1, the value used here for no selection.
    /// </summary>
    public static readonly BindableProperty PickerSelectedIndexProperty = BindableProperty.Create(nameof(PickerSelectedIndex), typeof(int), typeof(SettingsPickerView), -1);

    public int PickerSelectedIndex
    {
        get => (int)GetValue(PickerSelectedIndexProperty);
        set => SetValue(PickerSelectedIndexProperty, value);
    }

    public static readonly BindableProperty PickerSelectedIndexChangedCommandProperty = BindableProperty.Create(nameof(PickerSelectedIndexChangedCommand), typeof(ICommand), typeof(SettingsPickerView));

    public ICommand PickerSelectedIndexChangedCommand
    {
        get => (ICommand)GetValue(PickerSelectedIndexChangedCommandProperty);
        set => SetValue(PickerSelectedIndexChangedCommandProperty, value);
    }

    /// <summary>
    /// One-way binding; each change runs OnPickerSelectedItemChanged to move the picker to the
    /// matching entry.
    /// </summary>
    public static readonly BindableProperty PickerSelectedItemProperty = BindableProperty.Create(nameof(PickerSelectedItem), typeof(object), typeof(SettingsPickerView), null, BindingMode.OneWay, null, OnPickerSelectedItemChanged);

    public object PickerSelectedItem
    {
        get => GetValue(PickerSelectedItemProperty);
        set => SetValue(PickerSelectedItemProperty, value);
    }

    /// <summary>
    /// Defaults to 50 when no width is bound.
    /// </summary>
    public static readonly BindableProperty PickerWidthRequestProperty = BindableProperty.Create(nameof(PickerWidthRequest), typeof(double), typeof(SettingsPickerView), 50d);

    public double PickerWidthRequest
    {
        get => (double)GetValue(PickerWidthRequestProperty);
        set => SetValue(PickerWidthRequestProperty, value);
    }

    public static readonly BindableProperty PickerAutomationIdProperty = BindableProperty.Create(nameof(PickerAutomationId), typeof(string), typeof(SettingsPickerView));

    public string PickerAutomationId
    {
        get => (string)GetValue(PickerAutomationIdProperty);
        set => SetValue(PickerAutomationIdProperty, value);
    }

    public SettingsPickerView()
    {
        InitializeComponent();
    }

    public void SetFocusToPicker()
    {
        PickerControl.Focus();
    }

    private void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // The command runs only when one is bound and it reports CanExecute(null) as true; it then
        // receives the picker's new index as its parameter.
        if (PickerSelectedIndexChangedCommand is not null && PickerSelectedIndexChangedCommand.CanExecute(null))
        {
            PickerSelectedIndexChangedCommand.Execute(PickerControl.SelectedIndex);
        }
    }

    private static void OnPickerSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        if (bindable is not SettingsPickerView settingsTemplateView)
        {
            return;
        }

        // A selected item that arrives before the items is dropped, and nothing here reapplies it
        // once the items are set.
        if (settingsTemplateView.PickerItems is null)
        {
            return;
        }

        // With items A, B, C, selecting B gives index 1. Selecting null, or an item not in the
        // list, gives -1 and clears the picker's selection.
        var index = newvalue == null ? -1 : settingsTemplateView.PickerItems.IndexOf(newvalue);
        settingsTemplateView.PickerControl.SelectedIndex = index;
    }
}

/*
 * Shows a printer status as a Grid whose XAML binds to the control itself. Changing
 * CurrentPrinterStatus raises a change notification only when the value differs, and
 * AppBackgroundColor picks one of two application resource colors by a Common flag. Assigning
 * IconTapped turns the command into a tap handler.
 */
using BelneNor.Converters;
using BelneNor.Models;
using System.Windows.Input;

namespace BelneNor.Controls;

public partial class PrinterStatusIcon : Grid
{
    PrinterStatusDetailsModel.PrinterStatus _currentPrinterStatus;
    public PrinterStatusDetailsModel.PrinterStatus CurrentPrinterStatus
    {
        get => _currentPrinterStatus;
        set
        {
            // Equal values are ignored, so bindings refresh only on a real change.
            if (_currentPrinterStatus != value)
            {
                _currentPrinterStatus = value;
                OnPropertyChanged(nameof(CurrentPrinterStatus));
            }
        }
    }

    public Color AppBackgroundColor
    {
        // Read from application resources on every get and never cached.
        get => Common.IsELMLite ?
            (Color)Application.Current!.Resources["ELMLiteAppBarColor"] :
            (Color)Application.Current!.Resources["AppBarColor"];
    }

    public static readonly BindableProperty IconTappedProperty =
        BindableProperty.Create(
            propertyName: nameof(IconTapped),
            returnType: typeof(ICommand),
            declaringType: typeof(PrinterStatusIcon),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (PrinterStatusIcon)bindable;
                // Clearing first means each new command replaces the earlier recognizer instead of
                // stacking beside it.
                control.GestureRecognizers.Clear();
                control.GestureRecognizers.Add(
                    new TapGestureRecognizer { Command = (ICommand)newValue });
            },
        propertyChanging: null,
        coerceValue: null,
        defaultValueCreator: null
        );
    public ICommand IconTapped
    {
        get => (ICommand)GetValue(IconTappedProperty);
        set => SetValue(IconTappedProperty, value);
    }

    public PrinterStatusIcon()
    {
        InitializeComponent();
        // XAML bindings inside the control resolve against its own properties.
        BindingContext = this;
    }
}

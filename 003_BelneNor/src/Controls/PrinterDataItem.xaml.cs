/*
 * A reusable view exposes a printer image, a model name and a tap command as bindable properties,
 * and its XAML binds to them by using the control itself as binding context.
 */
using System.Windows.Input;


namespace BelneNor.Controls;


public partial class PrinterDataItem : ContentView
{

    /// <summary>
    /// A new image can change the rendered size, so the change callback calls InvalidateLayout to
    /// make the control be measured again.
    /// </summary>
    public static readonly BindableProperty PrinterModelImageProperty = BindableProperty.Create(nameof(PrinterModelImage), typeof(ImageSource), typeof(PrinterDataItem), propertyChanged: (bindable, oldvalue, newvalue) => ((PrinterDataItem)bindable).InvalidateLayout());
    public ImageSource PrinterModelImage
    {
        get => (ImageSource)GetValue(PrinterModelImageProperty);
        set => SetValue(PrinterModelImageProperty, value);
    }

    /// <summary>
    /// A longer or shorter name can change the size too, so it triggers the same relayout.
    /// </summary>
    public static readonly BindableProperty PrinterModelNameProperty = BindableProperty.Create(nameof(PrinterModelName), typeof(string), typeof(PrinterDataItem), propertyChanged: (bindable, oldvalue, newvalue) => ((PrinterDataItem)bindable).InvalidateLayout());
    public string PrinterModelName
    {
        get => (string)GetValue(PrinterModelNameProperty);
        set => SetValue(PrinterModelNameProperty, value);
    }

    /// <summary>
    /// The stored type is ICommand, so any ICommand implementation can be assigned here.
    /// </summary>
    public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(PrinterDataItem));
    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }


    public PrinterDataItem()
	{ 
		InitializeComponent();
        // Bindings in the XAML then resolve against this control's own properties, not an
        // inherited page context.
        BindingContext = this;
    }


    
}

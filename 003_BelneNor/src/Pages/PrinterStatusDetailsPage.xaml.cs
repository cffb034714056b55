/*
 * Shows printer status details through a view model passed in by the caller.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;
using Microsoft.Maui.Graphics;

namespace BelneNor.Pages;

public partial class PrinterStatusDetailsPage : BaseContentPage
{
    public PrinterStatusDetailsPage(PrinterStatusViewModel printerStatusViewModel)
    {
        InitializeComponent();
        ViewModel = printerStatusViewModel;
        // Bindings resolve against the page itself, so markup reaches the view model through its
        // ViewModel property.
        BindingContext = this;
    }
}

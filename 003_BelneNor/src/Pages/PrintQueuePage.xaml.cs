/*
 * Shows the printer status view model's print queue, logs one analytics event each time the page
 * is built, and resets the list selection after every tap.
 */
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using BelneNor.Converters;
using BelneNor.BaseClasses;
using BelneNor.Helpers;

namespace BelneNor.Pages
{
    public partial class PrintQueuePage : BaseContentPage
    {
        public PrintQueuePage(PrinterStatusViewModel printerStatusViewModel)
        {
            InitializeComponent();
            ViewModel = printerStatusViewModel;
            // XAML bindings resolve against the page itself, so they reach the view model through
            // the page's ViewModel property.
            this.BindingContext = this;

            // The null-conditional call skips logging when Common.Analytics is null.
            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Printing", "Print Jobs in Queue Accessed", "Queue Accessed"));
            PrintQueueListView.ItemTapped += PrintQueueListView_ItemTapped;
        }

        private void PrintQueueListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Each tap replaces the tapped item with the value 0 as the selection.
            PrintQueueListView.SelectedItem = 0;
        }
    }
}

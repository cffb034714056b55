/*
 * Shows printer status details and opens the print queue on tap. The constructor stores the passed
 * view model and binds the page to itself so the XAML can reach the command, which pushes a print
 * queue page built on the same view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.Pages
{
    public partial class PrinterStatusAboutPage : BaseContentPage
    {
        private ICommand _navigatePrintQueueTapped;

        public ICommand NavigatePrintQueueTapped
        {
            get
            {
                // Built once on first read; exceptions from the navigation are logged here rather
                // than rethrown.
                return _navigatePrintQueueTapped ?? (_navigatePrintQueueTapped = new AsyncCommand(ShowPrintQueueView, onException: ex =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on About in printer status view.");
                    }
                    ));
            }
        }

        public PrinterStatusAboutPage(PrinterStatusViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;

            // The page itself is the binding context, so XAML binds to NavigatePrintQueueTapped
            // directly.
            BindingContext = this;
        }


        private async Task ShowPrintQueueView()
        {
            // The cast relies on the constructor having stored a PrinterStatusViewModel; the queue
            // page shares that same instance.
            PrintQueuePage printQueuePage = new PrintQueuePage((PrinterStatusViewModel)ViewModel);
            await Common.CustomNavigation.PushAsync(printQueuePage);
        }
    }
}

/*
 * Forwards the printer status view model's commands and settings flag through the view, reading
 * each live from BindingContext on every access.
 */
using System.Windows.Input;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews
{
   public partial class PrinterStatusView : ContentView
   {
        public ICommand AboutTappedCommand => ViewModel.AboutTappedCommand;

      public ICommand PrinterSettingsTappedCommand
      {
         get
         {
            PrinterStatusView v = this;
            return v.ViewModel.PrinterSettingsTappedCommand;
         }
      }

      public ICommand SetAutoShutoffCommand
      {
         get
         {
            PrinterStatusView v = this;
            return v.ViewModel.SetAutoShutoffCommand;
         }
      }

      public PrinterStatusViewModel ViewModel
      {
         // Yields null when BindingContext is unset or another type, so the forwarding getters
         // then throw.
         get { return BindingContext as PrinterStatusViewModel; }
      }
       public bool ShowPrinterSettings => ViewModel.ShowPrinterSettings;

    }
}

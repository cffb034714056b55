using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.PartialViews;
using CymeNia.Logging;

namespace BelneNor.ViewModels;

/// <summary>
/// The list of printer models in the "where is my printer's name" popup: a tap on a model closes the list and
/// shows that model's drawing.
/// </summary>
public class FindMyPrinterIdSelectionViewModel : ViewModel
{
    private ICommand? _onDoneCommand;

    public FindMyPrinterIdSelectionViewModel(Layout printerDataLayout)
    {
        printerDataLayout.Children.Clear();
        foreach (var printer in ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.Where(p => p.IsReadyForShipping))
        {
            printerDataLayout.Children.Add(new PrinterDataItem
            {
                PrinterModelImage = printer.ImageFile,
                PrinterModelName = printer.FriendlyName,
                TappedCommand = new Command(() => OnPrinterTapped(printer).SafeFireAndForget(ex =>
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping a printer model.", nameof(OnPrinterTapped)))),
                AutomationId = printer.PrinterAutomationId
            });
        }
    }

    public ICommand OnDoneCommand => _onDoneCommand ??= new AsyncCommand(
        async () => await Common.CustomNavigation.ClosePopupAsync(),
        null,
        ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close this popup."),
        false);

    /// <summary>
    /// The model's drawing is the embedded "SVG.UI.{driver name}_printer_name.svg".
    /// </summary>
    private static async Task OnPrinterTapped(ExpressLabelsPrinterData printer)
    {
        await Common.CustomNavigation.ClosePopupAsync();
        var popup = new FindMyPrinterIdPopup(new FindMyPrinterIdViewModel($"SVG.UI.{printer.PrinterData.DriverName}_printer_name.svg"));
        await Common.CustomNavigation.OpenPopup(popup);
    }
}

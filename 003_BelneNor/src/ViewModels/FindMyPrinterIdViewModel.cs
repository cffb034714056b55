using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using CymeNia.Logging;

namespace BelneNor.ViewModels;

/// <summary>
/// The popup that shows, as an embedded SVG drawing, where a printer model carries its name.
/// </summary>
public class FindMyPrinterIdViewModel : ViewModel
{
    private ICommand? _onDoneCommand;

    public FindMyPrinterIdViewModel(string svgFileName)
    {
        SvgFileName = svgFileName;
    }

    /// <summary>
    /// Resource name of the drawing, relative to the app's assembly (e.g. "SVG.UI.MM100BT_printer_name.svg").
    /// </summary>
    public string SvgFileName { get; }

    public ICommand OnDoneCommand => _onDoneCommand ??= new AsyncCommand(
        async () => await Common.CustomNavigation.ClosePopupAsync(),
        null,
        ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close this popup."),
        false);
}

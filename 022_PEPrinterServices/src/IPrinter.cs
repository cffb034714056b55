using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace PE.PrinterServices
{
    /// <summary>
    /// Per-printer operations: read loaded part info and ribbon colour, and send a print data
    /// stream with document name, part and label count.
    /// </summary>
    public interface IPrinter
    {
        string Name { get; set; }
        PrinterInformation PrinterInfo { get; set; }
        Task<BiDiPartInfo> GetPartInfo();
        Task<Color> GetRibbonColor();

        // ReSharper disable once UnusedParameter.Local
        Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false);
    }
}

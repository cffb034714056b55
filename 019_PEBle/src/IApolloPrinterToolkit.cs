/*
 * Printer operations available over the connection. A job stream can be printed plainly, with
 * print options, or as full PICL. The printer can also cut or feed a label, clear dismissable
 * errors, and set its shutdown timeout in minutes. Each returns its operation object
 * asynchronously.
 */
using System.IO;
using System.Threading.Tasks;
using PE.Printing;

namespace PE.Ble
{
    public interface IApolloPrinterToolkit
    {
        Task<PrintJobOperation> Print(Stream printJob);

        Task<PrintJobOperation> PrintMultiple(Stream printJob, PrintOptions printOptions);

        Task<PrintJobOperation> PrintFullPicl(Stream printJob, PrintOptions printOptions);

        Task<CutLabelOperation> CutLabel();

        Task<FeedLabelOperation> FeedLabel();

        Task<ClearDismissableErrorsOperation> ClearDismissableErrors();

        Task<SetPrinterShutdownTimeoutOperation> SetPrinterShutdownTimeout(int minutes);
    }
}

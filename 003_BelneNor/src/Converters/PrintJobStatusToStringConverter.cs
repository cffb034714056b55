/*
 * Maps a print job status to a localized text, one resource key per known status.
 */
using System.Globalization;
using BelneNor.ExtensionMethods;
using PE.MonitoringEngine;

namespace BelneNor.Converters;

/// <summary>
/// Shows a print queue entry's status in the app's language.
/// </summary>
public class PrintJobStatusToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any other value, null included, gives null, so the bound text stays empty.
        if (value is not PrintQueueEntry.PrintJobStatus status)
        {
            return null;
        }

        switch (status)
        {
            case PrintQueueEntry.PrintJobStatus.PrintPending:
                return "PrinterStatus_JobPending".Localize();
            case PrintQueueEntry.PrintJobStatus.Printing:
                return "PrinterStatus_JobPrinting".Localize();
            case PrintQueueEntry.PrintJobStatus.PrintComplete:
                return "PrinterStatus_JobComplete".Localize();
            case PrintQueueEntry.PrintJobStatus.PrintError:
                return "PrinterStatus_JobError".Localize();
            // An enum value other than the four listed, or an undefined number cast to the enum,
            // shows the unknown-status text.
            default:
                return "PrinterStatus_Unknown".Localize();
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

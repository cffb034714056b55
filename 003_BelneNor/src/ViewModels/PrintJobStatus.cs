/*
 * Lists print job states: Unknown (0), then printing, succeeded and failed.
 */
namespace BelneNor.ViewModels
{
    public enum PrintJobStatus
    {
        Unknown,
        Printing,
        PrintingSucceeded,
        PrintingFailed
    }
}

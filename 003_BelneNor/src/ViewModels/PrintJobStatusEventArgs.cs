

/*
 * Event data with an optional exception and optional print job status.
 */
namespace BelneNor.ViewModels
{
    public class PrintJobStatusEventArgs : EventArgs
    {
        public Exception? Exception { get; set; }

        public PrintJobStatus? PrintJobStatus { get; set; }
    }
}

/*
 * Exception that pairs its message with a PrintJobOperation value, fixed at construction and
 * exposed read-only.
 */
using PE.Ble;

namespace BelneNor.ViewModels
{
    public class ApolloPrintException : Exception
    {
        public ApolloPrintException(string message, PrintJobOperation printJobOperation) : base(message)
        {
            PrintJobOperation = printJobOperation;
        }

        public PrintJobOperation PrintJobOperation { get; }
    }
}

/*
 * Describes the result of a print request: besides the request result kept by the ApolloOperation
 * base, it holds the callback that supplies jobs and two write-once fields, a job status and an
 * error detail. For each field the first value set wins and later attempts return false, so the
 * earliest recorded outcome is the one reported.
 */
using System;

namespace PE.Ble
{
    public class PrintJobOperation : ApolloOperation
    {
        /// <summary>
        /// The refused results (busy, not ready, not connected, wrong printer) are made by reflection with the
        /// request result alone.
        /// </summary>
        public PrintJobOperation(ApolloOperationRequestResult requestResult)
            : this(requestResult, null)
        {
        }

        public PrintJobOperation(ApolloOperationRequestResult requestResult, Func<Tuple<string, byte[], Printing.PrintOptions>> getNextPrintJob = null)
            : base (requestResult)
        {
            GetNextPrintJob = getNextPrintJob;
        }

        /// <summary>
        /// This is null for operations built with the single-argument constructor, so code reading
        /// it must allow for that.
        /// </summary>
        public Func<Tuple<string, byte[], Printing.PrintOptions>> GetNextPrintJob { get; }

        public enum PrintJobStatus
        {
            PrintedOk,
            NeedsReprint
        }

        PrintJobStatus? _jobStatus;
        public PrintJobStatus? JobStatus => _jobStatus;

        /// <summary>
        /// Example: TrySetJobStatus(NeedsReprint) followed by TrySetJobStatus(PrintedOk) leaves
        /// NeedsReprint, returning true and then false.
        /// </summary>
        public bool TrySetJobStatus(PrintJobStatus printJobStatus)
        {
            if (_jobStatus == null)
            {
                _jobStatus = printJobStatus;
                return true;
            }
            return false;
        }

        public enum PrintJobErrorDetail
        {
            None,
            FatalError,
            CutError,
            PrinterBusy,
            MediaIsInvalid,
            SubstrateRemainingOut,
            LowPowerError,
            PrinterDidntRespond,
            CouldNotSendPrintJob,
            PrintJobFailed,
            PrintJobAborted,
            PrintJobTooLarge,
            LeadingEdge,
            SubstrateStall,
            SubstrateOut
        }

        PrintJobErrorDetail? _errorDetail;
        public PrintJobErrorDetail? ErrorDetail => _errorDetail;
        public bool TrySetErrorDetails(PrintJobErrorDetail errorDetail)
        {
            if (_errorDetail == null)
            {
                _errorDetail = errorDetail;
                return true;
            }
            return false;
        }
    }
}

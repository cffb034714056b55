/*
 * Outcome of a print attempt: ReturnCode is the send result, and Exception is set whenever
 * connecting or sending failed.
 */
using System;

namespace PE.PrinterServices
{
    public class PrintToPrinterResult
    {
        public bool ReturnCode;
        public Exception Exception;

        public PrintToPrinterResult()
        {
        }

        public PrintToPrinterResult(bool returnCode, Exception ex)
        {
            ReturnCode = returnCode;
            Exception = ex;
        }
    }
}

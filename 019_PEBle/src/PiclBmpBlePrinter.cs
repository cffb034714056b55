/*
 * Exposes a BLE printer's operations as tasks that complete when the matching BleMonitoringEngine
 * operation finishes. Each operation method builds its request as a lambda and hands it to
 * RunRequest, which starts the request and awaits its completion only if it was accepted. The
 * print methods read a job stream and give the engine a callback that yields one job tuple (GUID
 * string, bytes, options) per call, ending with an empty GUID and an empty array. In Print and
 * PrintMultiple, a shared lock and a cancelled flag stop that callback from reading the stream
 * once the awaited print has returned, and a final job status is then settled.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.Printing;
using CymeNia.Logging;

namespace PE.Ble
{
    public class PiclBmpBlePrinter : PiclBmpBasePrinter, IPrinter, IApolloPrinterToolkit
    {
        public string Name { get; set; }
        public PrinterInformation PrinterInfo { get; set; }
        public PiclBmpBlePrinter(PrinterInformation printerInformation) : base (printerInformation)
        {
            PrinterInfo = printerInformation;
        }

        public Task<BiDiPartInfo> GetPartInfo()
        {
            // The PICL check comes first, so a printer flagged for both protocols is queried over
            // PICL; both lookups run synchronously and are only wrapped in completed tasks.
            if (PrinterInfo.IsPiclEnabled)
            {
                return Task.FromResult(GetPartInfoImplementationAfterConnection());
            }
            else if (PrinterInfo.IsBmpProtocol)
            {
                return Task.FromResult(GetBMPPartInfoImplementationAfterConnection());
            }

            throw new NotImplementedException();
        }

        public async Task<T> RunRequest<T>(Func<T> request) where T : ApolloOperation
        {
            // The request runs synchronously on the caller's thread, and a refused request
            // (WasAccepted false) is returned at once without waiting, so callers must check
            // WasAccepted before reading results.
            var requestResult = request();
            if (requestResult.WasAccepted)
            {
                // It is possible for a Bluetooth printer to be disconnected between the time that it is selected for printing
                // and the time that the print job is attempted.  This scenario will never occur in our current UI flow, however it is a scenario
                // that we will need to account for in the future.
                await requestResult.Completed.Task;
            }
            return requestResult;
        }

        // This API is now deprecated - It was observed as a horrible user experience and as
        // a convenience to other developers, it is now a NotImplementedException,
        // Future development should ONLY use IApolloPrinterToolkit.
        public async Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart,
            int totalLabelCount, bool waitForResponse = false)
        {
            throw new NotImplementedException("use the IApolloPrinterToolkit");
        }

        public async Task<PrintJobOperation> Print(Stream printJob)
        {
            // The reader leaves the stream open. The expected layout is an Int32 job count, then
            // for each job an Int32 length, an Int32 offset where a GUID goes, and that many job
            // bytes; BinaryReader reads the Int32 values little-endian.
            var binaryReader = new BinaryReader(printJob, System.Text.Encoding.UTF8, true);
            var numberOfPrintJobs = binaryReader.ReadInt32();
            byte[] printJobBytes = null;
            var numberOfProcessedPrintJobs = 0;

            var callbackLock = new object();
            bool cancelled = false;

            // The callback hands out one job per call and is guarded by callbackLock, so calls
            // cannot interleave with each other or with the cancellation below while the shared
            // reader and counters are in use.
            var getNextPrintJob = new Func<Tuple<string, byte[], PrintOptions>>(() =>
            {
                lock (callbackLock)
                {
                    // An empty GUID and an empty array mark that no more jobs will come, both
                    // after cancellation and once all jobs have been handed out.
                    if (cancelled)
                    {
                        return Tuple.Create(string.Empty, new byte[0], (PrintOptions) null);
                    }

                    if (numberOfProcessedPrintJobs >= numberOfPrintJobs)
                    {
                        return Tuple.Create(string.Empty, new byte[0], (PrintOptions) null);
                    }

                    numberOfProcessedPrintJobs++;
                    var printJobLength = binaryReader.ReadInt32();
                    var offsetForGuid = binaryReader.ReadInt32();
                    // A fresh GUID with its dashes removed is 32 hex characters, so 32 UTF-8 bytes
                    // overwrite the job at offsetForGuid; for example, offset 100 in a 500-byte
                    // job replaces bytes 100 to 131.
                    var printJobGuid = Guid.NewGuid().ToString().Replace("-", "");
                    var printJobGuidBytes = System.Text.Encoding.UTF8.GetBytes(printJobGuid);
                    // The buffer is reused only when the next job has exactly the same length, so
                    // consecutive tuples can share one array, and a consumer must finish with a
                    // job before asking for the next.
                    if (printJobBytes == null || printJobBytes.Length != printJobLength)
                    {
                        printJobBytes = new byte[printJobLength];
                    }

                    // With throwOnEndOfStream false, a truncated stream does not throw; the unread
                    // tail keeps whatever the buffer held before.
                    binaryReader.BaseStream.ReadAtLeast(printJobBytes.AsSpan(0, printJobLength), printJobLength, throwOnEndOfStream: false);
                    System.Buffer.BlockCopy(printJobGuidBytes, 0, printJobBytes, offsetForGuid, printJobGuidBytes.Length);
                    return Tuple.Create(printJobGuid, printJobBytes, (PrintOptions) null);
                }
            });
            var currentPrintJobOperation = await RunRequest(() => BleMonitoringEngine.Print(PrinterInfo, getNextPrintJob));

            // Once the awaited print returns, any later callback call gets the end tuple instead
            // of reading the stream after this method has finished with it.
            lock (callbackLock)
            {
                cancelled = true;
            }

            if (!currentPrintJobOperation.WasAccepted)
            {
                return currentPrintJobOperation;
            }

            // TrySetJobStatus only takes effect while no status is set, so this branch leaves
            // PrintedOk as it is, and the else branch turns a missing status into NeedsReprint
            // while keeping an existing NeedsReprint.
            if (currentPrintJobOperation.JobStatus != null &&
                currentPrintJobOperation.JobStatus.Value == PrintJobOperation.PrintJobStatus.PrintedOk)
            {
                currentPrintJobOperation.TrySetJobStatus(PrintJobOperation.PrintJobStatus.PrintedOk);
            }
            else
            {
                currentPrintJobOperation.TrySetJobStatus(PrintJobOperation.PrintJobStatus.NeedsReprint);
                currentPrintJobOperation.TrySetJobStatus(PrintJobOperation.PrintJobStatus.NeedsReprint);
            }

            return currentPrintJobOperation;
        }

        public async Task<PrintJobOperation> PrintMultiple(Stream printJob, PrintOptions printOptions)
        {
            var binaryReader = new BinaryReader(printJob, System.Text.Encoding.UTF8, true);
            // Returns null rather than an operation when the stream cannot be read, so the caller
            // has to handle both outcomes.
            if (!binaryReader.BaseStream.CanRead) return null;
            var numberOfPrintJobs = binaryReader.ReadInt32();
            byte[] printJobBytes = null;
            // The buffer starts as large as the whole stream, which is enough for every job
            // combined, since the jobs lie inside that stream.
            byte[] printJobTotalBytes = new byte[printJob.Length];
            var numberOfProcessedPrintJobs = 0;
            var callbackLock = new object();
            bool cancelled = false;
            // Only the M511 driver gets all remaining jobs concatenated into one tuple per
            // callback; other drivers get one job per call through the same loop.
            bool sendMultiplePages = printOptions.SelectedPrinter.PrinterInfo.DriverName == "M511";

            var getNextPrintJob = new Func<Tuple<string, byte[], PrintOptions>>(() =>
            {
                lock (callbackLock)
                {
                    if (cancelled)
                    {
                        return Tuple.Create(string.Empty, new byte[0], (PrintOptions) null);
                    }

                    if (numberOfProcessedPrintJobs >= numberOfPrintJobs)
                    {
                        return Tuple.Create(string.Empty, new byte[0], (PrintOptions) null);
                    }

                    // There is one GUID per call, so when several jobs are concatenated, every one
                    // of them receives this same GUID.
                    var totalPrintJobLength = 0;
                    var printJobGuid = Guid.NewGuid().ToString().Replace("-", "");
                    var printJobGuidBytes = System.Text.Encoding.UTF8.GetBytes(printJobGuid);

                    try
                    {
                        // Array.Resize below may have shrunk the buffer on a previous call, so it
                        // is regrown to the stream size before filling.
                        if (printJobTotalBytes.Length < printJob.Length)
                        {
                            printJobTotalBytes = new byte[printJob.Length];
                        }

                        do
                        {
                            numberOfProcessedPrintJobs++;
                            var printJobLength = binaryReader.ReadInt32();
                            var offsetForGuid = binaryReader.ReadInt32();
                            // Unlike in Print, this buffer only grows, so it can be longer than
                            // the current job; only the first printJobLength bytes are read and
                            // copied.
                            if (printJobBytes == null || printJobBytes.Length < printJobLength)
                            {
                                printJobBytes = new byte[printJobLength];
                            }

                            binaryReader.BaseStream.ReadAtLeast(printJobBytes.AsSpan(0, printJobLength), printJobLength, throwOnEndOfStream: false);
                            System.Buffer.BlockCopy(printJobGuidBytes, 0, printJobBytes, offsetForGuid, printJobGuidBytes.Length);
                            // Example: M511 jobs of 300 and 200 bytes land at offsets 0 and 300,
                            // totalPrintJobLength ends at 500, and the array is trimmed to 500
                            // bytes.
                            System.Buffer.BlockCopy(printJobBytes, 0, printJobTotalBytes, totalPrintJobLength, printJobLength);
                            totalPrintJobLength += printJobLength;

                        } while (sendMultiplePages && numberOfProcessedPrintJobs < numberOfPrintJobs);

                        Array.Resize(ref printJobTotalBytes, totalPrintJobLength); // remove remaining empty bytes in the buffer
                        return Tuple.Create(printJobGuid, printJobTotalBytes, (PrintOptions) null);
                    }
                    catch (Exception e)
                    {
                        // Any read or copy failure, such as a short stream or an offset that
                        // places the GUID past the job, is logged and ends the sequence with the
                        // empty tuple.
                        ProxyLogger.Instance.Error(GetType(), e, "Error printing: " + printJobGuid + ".");
                        return Tuple.Create(string.Empty, new byte[0], (PrintOptions) null);
                    }
                }
            });
            var currentPrintJobOperation = await RunRequest(() => BleMonitoringEngine.Print(PrinterInfo, getNextPrintJob));

            lock (callbackLock)
            {
                cancelled = true;
            }

            if (!currentPrintJobOperation.WasAccepted)
            {
                return currentPrintJobOperation;
            }

            // Only a missing status becomes NeedsReprint, since TrySetJobStatus ignores calls once
            // a status has been set.
            if (currentPrintJobOperation.JobStatus == null ||
                currentPrintJobOperation.JobStatus.Value != PrintJobOperation.PrintJobStatus.PrintedOk)
            {
                currentPrintJobOperation.TrySetJobStatus(PrintJobOperation.PrintJobStatus.NeedsReprint);
            }

            return currentPrintJobOperation;
        }

        public async Task<PrintJobOperation> PrintFullPicl(Stream printJob, PrintOptions printOptions)
        {
            // The whole stream is one job; the caller's print options go into every tuple,
            // including the end tuple, and no GUID is written into the bytes.
            var numberOfPrintJobs = 1;
            byte[] printJobBytes = null;
            var numberOfProcessedPrintJobs = 0;

            var callbackLock = new object();

            var getNextPrintJob = new Func<Tuple<string, byte[], PrintOptions>>(() =>
            {
                lock (callbackLock)
                {
                    if (numberOfProcessedPrintJobs >= numberOfPrintJobs)
                    {
                        return Tuple.Create(string.Empty, new byte[0], printOptions);
                    }
                    numberOfProcessedPrintJobs++;
                    var printJobLength = (int) printJob.Length;
                    var printJobGuid = Guid.NewGuid().ToString().Replace("-", "");
                    if (printJobBytes == null || printJobBytes.Length < printJobLength)
                    {
                        printJobBytes = new byte[printJobLength];
                    }
                    // The returned buffer may be longer than the stream if it was reused. The
                    // stream is read until the job is in or the stream ends.
                    printJob.ReadAtLeast(printJobBytes.AsSpan(0, printJobLength), printJobLength, throwOnEndOfStream: false);
                    return Tuple.Create(printJobGuid, printJobBytes, printOptions);
                }
            });
            return await RunRequest(() => BleMonitoringEngine.Print(PrinterInfo, getNextPrintJob));
        }

        public async Task<CutLabelOperation> CutLabel()
        {
            // CutLabel, FeedLabel, ClearDismissableErrors and SetPrinterShutdownTimeout all follow
            // the RunRequest pattern, so each returns its operation either as refused or after its
            // completion.
            return await RunRequest(() => BleMonitoringEngine.CutLabel(PrinterInfo));
        }


        public async Task<FeedLabelOperation> FeedLabel()
        {
            return await RunRequest(() => BleMonitoringEngine.FeedLabel(PrinterInfo));
        }

        public async Task<ClearDismissableErrorsOperation> ClearDismissableErrors()
        {
            return await RunRequest(() => BleMonitoringEngine.ClearDismissableErrors(PrinterInfo));
        }

        public async Task<SetPrinterShutdownTimeoutOperation> SetPrinterShutdownTimeout(int timeout)
        {
            return await RunRequest(() => BleMonitoringEngine.SetPrinterShutdownTimeout(PrinterInfo, timeout));
        }
    }
}

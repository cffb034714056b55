/*
 * A Bluetooth printer that reaches the printer through PiclBmpBasePrinter. Its two methods forward
 * to the base implementations, and it keeps the record it was built from so callers can read it
 * back as a Bluetooth record.
 */
using PE.PrintServices.Droid;
using PE.PrinterServices;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol;
using PE.MonitoringEngine.Protocol.BMP;
using CymeNia.Logging;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using System.Threading.Tasks;
using System.IO;
using System;

namespace PE.PrintServices.Droid
{
    public class PiclBluetoothPrinter : PiclBmpBasePrinter, IPrinter
    {
        public string Name { get; set; }

        public PrinterInformation PrinterInfo { get; set; }

        /// <summary>
        /// Null when the stored record is not a Bluetooth record.
        /// </summary>
        public BluetoothPrinterInformation BluetoothPrinterInfo => PrinterInfo as BluetoothPrinterInformation;

        public PiclBluetoothPrinter(PrinterInformation printerInformation) : base(printerInformation)
        {
            // One Parameter Constructor for Making Registration Possible
            PrinterInfo = printerInformation;
        }

        public async Task<BiDiPartInfo> GetPartInfo()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // context.
            return await GetPartInfoImplementation()
                .ConfigureAwait(false);
        }

        public async Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false)
        {
            return await PrintToPrinterImplementation(printerDataStream, documentName, substratePart, totalLabelCount, waitForResponse)
                    .ConfigureAwait(false);
        }
    }
}

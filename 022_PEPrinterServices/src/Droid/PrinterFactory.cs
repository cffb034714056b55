using PE.PrintServices.Droid;
using System;

namespace PE.PrinterServices.Droid
{
    /// <summary>
    /// Picks the concrete IPrinter for a stored record. BLE records are rejected, Wi-Fi records get
    /// a PiclBmpWifiPrinter and Bluetooth records a PiclBluetoothPrinter. Any other record throws
    /// NotSupportedException.
    /// </summary>
    public class PrinterFactory : IPrinterFactory
    {
        public IPrinter CreatePrinter(PrinterInformation printerInformation)
        {
            if (!BleGenericPrinterInformationHelper.IsBlePrinter(printerInformation))
            {
                if (printerInformation is WifiPrinterInformation)
                {
                    return new PiclBmpWifiPrinter(printerInformation);
                }

                // Also matches BluetoothUnknownPrinterInformation, since ExtensionMethods builds
                // it under a BluetoothPrinterInformation constraint.
                if (printerInformation is BluetoothPrinterInformation)
                {
                    return new PiclBluetoothPrinter(printerInformation);
                }
            }
            throw new NotSupportedException();
        }
    }
}

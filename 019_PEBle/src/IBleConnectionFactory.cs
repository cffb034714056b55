using PE.MonitoringEngine;
using PE.PrinterServices;

namespace PE.Ble
{
    /// <summary>
    /// Each platform supplies its own factory; on Android the connection needs a Context.
    /// </summary>
    public interface IBleConnectionFactory
    {
        /// <summary>
        /// Creates a connection for the given printer.
        /// </summary>
        /// <param name="printerInformation"></param>
        /// <param name="piclBmpService"></param>
        /// <returns></returns>
        BleDeviceConnection CreateConnection(PrinterInformation printerInformation, PiclBmpService piclBmpService);
    }
}

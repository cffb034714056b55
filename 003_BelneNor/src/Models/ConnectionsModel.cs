/*
 * Holds process-wide printer connection state in static properties, which the static constructor
 * sets to connected with a fixed printer name before first use.
 */
namespace BelneNor.Models
{
    public static class ConnectionsModel
    {
        public enum ConnectionStatus
        {
            Unknown = 0,
            Connected = 1,
            Disconnected = 2
        }

        public static string CurrentPrinterName { get; set; }
        public static ConnectionStatus CurrentPrinterConnectionStatus { get; set; }

        static ConnectionsModel()
        {
            CurrentPrinterConnectionStatus = ConnectionStatus.Connected;
            CurrentPrinterName = "MP6x";
        }
    }
}

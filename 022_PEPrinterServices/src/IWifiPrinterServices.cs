using System;
using System.Threading.Tasks;

namespace PE.PrinterServices
{
    /// <summary>
    /// IPrinterServices is the shared discovery contract. It covers start and stop, plus events for
    /// recognised printers and for unknown ones, which carry a func from a string and a bool to
    /// PrinterInformation. IWifiPrinterServices adds Wi-Fi state, the network name and
    /// location-service checks.
    /// </summary>
    public interface IPrinterServices
    {
        event EventHandler<PrinterInformation> PrinterDiscovered;
        event EventHandler<Func<string, bool, PrinterInformation>> UnknownPrinterDiscovered;

        void StartPrinterDiscovery();
        void StopPrinterDiscovery();
    }

    public interface IWifiPrinterServices : IPrinterServices
    {
        event EventHandler WifiStateChanged;

        string CurrentNetworkName { get; }
        Func<Task> HandleLocationServicesInActivityFunc { get; set; }

        bool IsSyranexPrinter(string networkName);
        bool IsLocationServiceEnabled();
        Task<bool> VerifyLocationServicesOn();
        /// <summary>
        /// Completes the task returned by VerifyLocationServicesOn in the Android implementation.
        /// </summary>
        void OnLocationServicesRequestResult(bool granted);
    }
}

using PE.PrinterServices;

namespace PE.Ble
{
    /// <summary>
    /// Provides an interface to inform the caller about discovered BLE devices.
    /// </summary>
    public interface IDiscoveredBleDevices
    {
        /// <summary>
        /// Receive a list of discovered BLE devices.
        /// </summary>
        /// <param name="bleDevices"></param>
        /// <param name="informationAboutBleDevices"></param>
        void HandleDiscoveredBleDevices(BleDevice[] bleDevices, BleGenericPrinterInformation[] informationAboutBleDevices);
    }
}

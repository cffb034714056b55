/*
 * Bluetooth counterpart of the Wi-Fi discovery contract. It adds adapter state, listing of paired
 * devices, an accessory picker with success and failure events, and unpairing by MAC address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PE.PrinterServices
{
    public interface IBluetoothPrinterServices : IPrinterServices
    {
        event EventHandler BluetoothStateChanged;

        event EventHandler AccessoryPickerSuccess;
        event EventHandler AccessoryPickerFailure;

        bool ShowPairedPrintersOnly { get; set; }
        bool IsBluetoothEnabled { get; }
        bool SupportsAccessoryPicker { get; }
        IEnumerable<PrinterInformation> BondedDevices { get; }
        IEnumerable<PrinterInformation> GetBondedDevices(string uknownDriverName, bool isPiclEnabled);

        Task<bool> VerifyBluetoothOn();

        void ShowAccessoryPicker(List<string> filteredDeviceNames = null);
        void UnPairDevice(string macAddress);
    }
}

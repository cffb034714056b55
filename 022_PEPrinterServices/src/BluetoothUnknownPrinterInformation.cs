/*
 * A Bluetooth printer record for a device that does not match any known name.
 */
namespace PE.PrinterServices
{
    public class BluetoothUnknownPrinterInformation : BluetoothPrinterInformation
    {
        public BluetoothUnknownPrinterInformation()
        {
        }
        
    }
}

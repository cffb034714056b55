/*
 * A printer record reached over classic Bluetooth, identified by the device MAC address, which is
 * serialized.
 */
using System.Runtime.Serialization;

namespace PE.PrinterServices
{
    [DataContract]
    public class BluetoothPrinterInformation : PrinterInformation
    {
        [DataMember]
        public string MacAddress { get; set; }

        public BluetoothPrinterInformation()
        {
        }
    }
}

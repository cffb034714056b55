/*
 * Extension methods that let code holding a base PrinterInformation test for the BLE subtype and
 * get its session bytes without casting.
 */
namespace PE.PrinterServices
{
    public static class BleGenericPrinterInformationHelper
    {
        /// <summary>
        /// Uses a type test, so subclasses count as BLE and a null reference gives false.
        /// </summary>
        public static bool IsBlePrinter(this PrinterInformation printerInformation)
        {
            return printerInformation is BleGenericPrinterInformation;
        }

        /// <summary>
        /// Returns null for null or for any non-BLE printer, so callers must check the result.
        /// </summary>
        public static byte[] SessionOwnershipGuidAsBytes(this PrinterInformation printerInformation)
        {
            if(!(printerInformation is BleGenericPrinterInformation bprinter))
            {
                return null;
            }                    

            return bprinter.SessionOwnershipGuidAsBytes();               
        }
    }
}

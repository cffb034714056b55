/*
 * Creates the Android implementation of a printer connection on each call, passing every one the
 * Context held since construction together with the printer information and PiclBmpService.
 */
using Android.Content;
using PE.MonitoringEngine;
using PE.PrinterServices;

namespace PE.Ble.Droid
{
    public class BleConnectionFactory : IBleConnectionFactory
    {
        Context _context;
        public BleConnectionFactory(Context context)
        {
            _context = context;
        }

        public PE.Ble.BleDeviceConnection CreateConnection(PrinterInformation printerInformation, PiclBmpService piclBmpService)
        {
            return new BleDeviceConnection(_context, printerInformation, piclBmpService);
        }
    }
}

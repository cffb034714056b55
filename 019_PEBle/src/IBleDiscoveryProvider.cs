/*
 * Platform scan contract; the Android version reports to the receiver until stopped is signaled or
 * timeToScan milliseconds elapse.
 */
using System.Threading.Tasks;

namespace PE.Ble
{
    public interface IBleDiscoveryProvider
    {
        void ScanForBleDevices(IDiscoveredBleDevices bleDeviceDiscoveredInterface, TaskCompletionSource<bool> stopped, int timeToScan);
    }
}

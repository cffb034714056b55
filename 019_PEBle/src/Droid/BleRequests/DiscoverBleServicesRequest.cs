/*
 * Request type that only OnServicesDiscovered completes, when service discovery finishes.
 */
namespace PE.Ble.Droid.BleRequests
{
    public class DiscoverBleServicesRequest : AndroidBleRequest
    {
    }
}

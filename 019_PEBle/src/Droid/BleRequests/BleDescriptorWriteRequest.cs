/*
 * Request type that only OnDescriptorWrite completes, on a descriptor write.
 */
namespace PE.Ble.Droid.BleRequests
{
    public class BleDescriptorWriteRequest : AndroidBleRequest
    {
    }
}

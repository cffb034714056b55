/*
 * Request type that only OnCharacteristicWrite completes, on a characteristic write.
 */
namespace PE.Ble.Droid.BleRequests
{
    public class BleWriteRequest : AndroidBleRequest
    {
    }
}

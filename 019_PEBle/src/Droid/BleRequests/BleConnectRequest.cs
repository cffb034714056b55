/*
 * Connect request that also records the profile state reported at completion.
 */
using Android.Bluetooth;

namespace PE.Ble.Droid.BleRequests
{
    public class BleConnectRequest : AndroidBleRequest
    {
        public ProfileState State { get; set; }
    }
}

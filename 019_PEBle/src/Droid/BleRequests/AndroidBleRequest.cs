/*
 * Adds a GATT status to BleRequest; IsOk holds only once completed with status Success.
 */
using Android.Bluetooth;

namespace PE.Ble.Droid.BleRequests
{
    public class AndroidBleRequest : BleRequest
    {
        public GattStatus Status { get; set; }

        public override bool IsOk => IsCompleted && Status == GattStatus.Success;
    }
}

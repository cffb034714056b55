/*
 * Disconnect request that forwards its completion to the system-disconnect completion source as a
 * SystemDisconnect result. It also reports whether its recorded GATT status equals the one treated
 * as an ownership disconnect.
 */
using System.Threading.Tasks;
using Android.Bluetooth;

namespace PE.Ble.Droid.BleRequests
{
    public class BleDisconnectRequest : AndroidBleRequest
    {
        private const GattStatus OwnershipDisconnectStatus = (GattStatus)19;

        private TaskCompletionSource<BleDisconnectResult> _systemDisconnected;

        public BleDisconnectRequest(TaskCompletionSource<BleDisconnectResult> systemDisconnected)
        {
            _systemDisconnected = systemDisconnected;
        }

        protected override void WasCompletedSuccessfullyChanged(bool ok)
        {
            // TrySetResult lets only the first completion set the shared result; later ones are
            // ignored.
            _systemDisconnected.TrySetResult(new BleDisconnectResult(ok, DisconnectReason.SystemDisconnect));
        }

        public bool WasOwnershipDisconnect => Status == OwnershipDisconnectStatus;
    }
}

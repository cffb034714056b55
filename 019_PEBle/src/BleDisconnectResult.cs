/*
 * Immutable result of a BLE disconnect, pairing a success flag with the reason reported for it.
 */
namespace PE.Ble
{
    public class BleDisconnectResult
    {
        public BleDisconnectResult( bool success, DisconnectReason disconnectReason )
        {
            Success = success;
            DisconnectReason = disconnectReason;
        }

        public DisconnectReason DisconnectReason { get; }

        public bool Success { get; }
    }
}

/*
 * Reasons a connection ended, numbered 1 to 14. The Android code reports SystemDisconnect for a
 * lost link and InvalidBleDevice when the remote device cannot be resolved.
 */
namespace PE.Ble
{
    public enum DisconnectReason : int
    {
        UserDisconnect = 1,
        SystemDisconnect = 2,
        InvalidBleDevice = 3,
        NoOwnership = 4,
        OwnershipTakenAway = 5,
        ConnectionError = 6,
        NoConnection = 7,
        InvalidOperation = 8,
        IgnoredSinceOk = 9,
        HeartbeatFailure = 10,
        Unknown = 11,
        CouldNotSubscribeToPiclProperties = 12,
        CouldNotReadSessionOwnership = 13,
        CouldNotClaimSessionOwnership = 14,
    }
}

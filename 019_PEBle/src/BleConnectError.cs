/*
 * Reasons a BLE connection attempt can fail, numbered 1 to 20. The Android connect sequence
 * returns one of these, or null when every step succeeded. Its steps run in this order: GATT
 * connect, service discovery, notification, descriptor write, then MTU.
 */
namespace PE.Ble
{
    public enum BleConnectError : int
    {
        NullBluetoothDevice = 1,
        ConnectedToDifferentPrinter = 2,
        CouldNotFindDevice = 3,
        UserDisconnect = 4,
        AlreadyDisconnected = 5,
        DisconnectBeforeConnect = 6,
        Unknown = 7,
        DontHaveOwnership = 8,
        Connected = 9,
        BluetoothGattNull = 10,
        CouldNotDiscoverServices = 11,
        CouldNotStartDiscoveringServices = 12,
        CouldNotSetMTU = 13,
        CouldNotRequestMTU = 14,
        ConnectionTimeout = 15,
        RemoteOwnershipWasPreviouslyTakenAway = 16,
        CouldNotWriteDescriptor = 17,
        WriteDescriptorTimeout = 18,
        CouldNotEnableNotification = 19,
        MTUIsTooSmall = 20,
    }
}

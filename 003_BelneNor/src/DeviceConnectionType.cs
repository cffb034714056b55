/*
 * Lists three connection kinds; Bluetooth is zero, so it is the default.
 */
namespace BelneNor
{
    public enum DeviceConnectionType
    {
        Bluetooth,
        Wifi,
        WifiDirect
    }
}

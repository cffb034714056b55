// Stand-in for Mono.Android's Android.Bluetooth.GattPermission.
namespace Android.Bluetooth
{
    [Flags]
    public enum GattPermission
    {
        Read = 1, ReadEncrypted = 2, Write = 16, WriteEncrypted = 32,
    }
}

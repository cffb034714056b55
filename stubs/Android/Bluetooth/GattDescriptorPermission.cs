// Stand-in for Mono.Android's Android.Bluetooth.GattDescriptorPermission.
namespace Android.Bluetooth
{
    [Flags]
    public enum GattDescriptorPermission
    {
        Read = 1, Write = 16,
    }
}

// Stand-in for Mono.Android's Android.Bluetooth.MajorDeviceClass.
namespace Android.Bluetooth
{
    public enum MajorDeviceClass
    {
        Misc = 0, Computer = 256, Phone = 512, Networking = 768, AudioVideo = 1024, Peripheral = 1280, Imaging = 1536, Wearable = 1792, Toy = 2048, Health = 2304, Uncategorized = 7936,
    }
}

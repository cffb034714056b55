// Stand-in for Mono.Android's Android.Bluetooth.DeviceClass.
namespace Android.Bluetooth
{
    public enum DeviceClass
    {
        ImagingUncategorized = 1536, ImagingDisplay = 1552, ImagingCamera = 1568, ImagingScanner = 1600, ImagingPrinter = 1664, PhoneSmart = 524, ComputerLaptop = 268,
    }
}

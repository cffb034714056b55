// Stand-in for Mono.Android's Android.Hardware.Usb.UsbClass.
namespace Android.Hardware.Usb
{
    public enum UsbClass
    {
        PerInterface = 0, Audio = 1, Comm = 2, Hid = 3, Printer = 7, MassStorage = 8, Hub = 9, CdcData = 10, VendorSpec = 255,
    }
}

// Stand-in for Mono.Android's Android.Hardware.Usb.UsbAddressing.
namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0, XferControl = 0, XferIsochronous = 1, XferBulk = 2, XferInterrupt = 3, NumberMask = 15, In = 128, DirMask = 128,
    }
}

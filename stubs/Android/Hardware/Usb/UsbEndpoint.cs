// Stand-in for Mono.Android's Android.Hardware.Usb.UsbEndpoint.
namespace Android.Hardware.Usb
{
    public class UsbEndpoint : Java.Lang.Object, Android.OS.IParcelable
    {
        public UsbEndpoint(int address, UsbAddressing type)
        {
            Address = address;
            Type = type;
        }

        public int Address { get; }
        public UsbAddressing Type { get; }
        public UsbAddressing Direction => (UsbAddressing)(Address & 0x80);
        public int EndpointNumber => Address & 0x0F;
        /// <summary>
        /// Fixed here; Android reads it from the descriptor.
        /// </summary>
        public int MaxPacketSize => 64;
    }
}

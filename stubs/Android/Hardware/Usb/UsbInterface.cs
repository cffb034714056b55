// Stand-in for Mono.Android's Android.Hardware.Usb.UsbInterface.
namespace Android.Hardware.Usb
{
    public class UsbInterface : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly UsbEndpoint[] _endpoints;

        public UsbInterface(int id, UsbClass interfaceClass, params UsbEndpoint[] endpoints)
        {
            Id = id;
            InterfaceClass = interfaceClass;
            _endpoints = endpoints;
        }

        public int Id { get; }
        public UsbClass InterfaceClass { get; }
        public int EndpointCount => _endpoints.Length;
        public UsbEndpoint GetEndpoint(int index) => _endpoints[index];
    }
}

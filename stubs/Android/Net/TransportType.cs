// Stand-in for Mono.Android's Android.Net.TransportType.
namespace Android.Net
{
    public enum TransportType
    {
        Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3, Vpn = 4,
    }
}

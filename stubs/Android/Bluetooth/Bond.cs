// Stand-in for Mono.Android's Android.Bluetooth.Bond.
namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10, Bonding = 11, Bonded = 12,
    }
}

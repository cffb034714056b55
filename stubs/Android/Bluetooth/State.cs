// Stand-in for Mono.Android's Android.Bluetooth.State.
namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10, TurningOn = 11, On = 12, TurningOff = 13,
    }
}

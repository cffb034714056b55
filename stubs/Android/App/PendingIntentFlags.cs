// Stand-in for Mono.Android's Android.App.PendingIntentFlags.
namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x2000000, Immutable = 0x4000000, NoCreate = 0x20000000, OneShot = 0x40000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000,
    }
}

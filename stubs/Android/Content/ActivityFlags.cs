// Stand-in for Mono.Android's Android.Content.ActivityFlags.
namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        ClearTask = 0x8000,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
    }
}

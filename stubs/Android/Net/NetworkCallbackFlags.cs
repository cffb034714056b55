// Stand-in for Mono.Android's Android.Net.NetworkCallbackFlags.
namespace Android.Net
{
    [Flags]
    public enum NetworkCallbackFlags
    {
        None = 0, IncludeLocationInfo = 1,
    }
}

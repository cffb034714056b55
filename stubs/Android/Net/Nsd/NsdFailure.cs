// Stand-in for Mono.Android's Android.Net.Nsd.NsdFailure.
namespace Android.Net.Nsd
{
    public enum NsdFailure
    {
        Internal = 0, AlreadyActive = 3, MaxLimit = 4, OperationNotRunning = 5, BadParameters = 6,
    }
}

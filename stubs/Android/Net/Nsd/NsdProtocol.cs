// Stand-in for Mono.Android's Android.Net.Nsd.NsdProtocol.
namespace Android.Net.Nsd
{
    public enum NsdProtocol
    {
        DnsSd = 1,
    }
}

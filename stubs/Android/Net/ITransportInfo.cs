// Stand-in for Mono.Android's Android.Net.ITransportInfo.
namespace Android.Net
{
    public interface ITransportInfo : Android.Runtime.IJavaObject
    {
    }
}

// Stand-in for Mono.Android's Android.Net.Network.
namespace Android.Net
{
    public class Network : Java.Lang.Object
    {
        internal Network()
        {
        }
    }
}

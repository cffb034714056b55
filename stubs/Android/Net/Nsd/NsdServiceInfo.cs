// Stand-in for Mono.Android's Android.Net.Nsd.NsdServiceInfo.
namespace Android.Net.Nsd
{
    public class NsdServiceInfo : Java.Lang.Object, Android.OS.IParcelable
    {
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public Java.Net.InetAddress Host { get; set; }
        public int Port { get; set; }
    }
}

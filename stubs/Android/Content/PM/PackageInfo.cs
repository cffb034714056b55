// Stand-in for Mono.Android's Android.Content.PM.PackageInfo.
namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }

        [Obsolete("deprecated")]
        public int VersionCode => (int)LongVersionCode;
    }
}

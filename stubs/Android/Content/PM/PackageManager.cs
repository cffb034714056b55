// Stand-in for Mono.Android's Android.Content.PM.PackageManager: the stand-in phone has Bluetooth LE, USB host
// and a camera, and knows only this app's package.
namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureBluetooth = "android.hardware.bluetooth";
        public const string FeatureUsbHost = "android.hardware.usb.host";
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraAny = "android.hardware.camera.any";

        internal static readonly PackageManager Instance = new PackageManager();

        static readonly string[] s_features = { FeatureBluetoothLe, FeatureBluetooth, FeatureUsbHost, FeatureCamera, FeatureCameraAny };

        public virtual bool HasSystemFeature(string name) => s_features.Contains(name);

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.StandIn.AndroidHost.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Android.StandIn.AndroidHost.VersionName,
                LongVersionCode = Android.StandIn.AndroidHost.VersionCode,
            };
        }

        /// <summary>
        /// The flags are ignored here.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

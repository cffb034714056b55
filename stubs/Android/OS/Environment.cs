// Stand-in for Mono.Android's Android.OS.Environment: shared external storage is a folder under the app's data.
namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.IO.Path.Combine(Android.StandIn.AndroidHost.DataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

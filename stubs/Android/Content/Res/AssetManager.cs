// Stand-in for Mono.Android's Android.Content.Res.AssetManager: the app's assets are the files under the folder
// the setting BELNENOR_ANDROID_ASSETS names (the app's output folder by default).
namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public static string Root { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_ANDROID_ASSETS") ?? AppContext.BaseDirectory;

        public Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(Root, fileName);
            if (!System.IO.File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return System.IO.File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var dir = System.IO.Path.Combine(Root, path);
            return Directory.Exists(dir) ? Directory.EnumerateFileSystemEntries(dir).Select(System.IO.Path.GetFileName).ToArray() : new string[0];
        }
    }
}

// Stand-in for MAUI's Android FileSystem: the app's internal storage, and its package files from the assets.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidFileSystem : IFileSystem
    {
        public string CacheDirectory => Android.App.Application.Context.CacheDir.AbsolutePath;

        public string AppDataDirectory => Android.App.Application.Context.FilesDir.AbsolutePath;

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult(Android.App.Application.Context.Assets.Open(filename));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(Android.Content.Res.AssetManager.Root, filename)));
    }
}

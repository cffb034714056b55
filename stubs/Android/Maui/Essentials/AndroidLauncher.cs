// Stand-in for MAUI's Android Launcher, Browser, Share and SemanticScreenReader: each starts the Android activity
// a phone would (recorded by the stand-in host) or speaks to the console; the share sheet also prints what it was
// handed.
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidLauncher : ILauncher, IBrowser, IShare, ISemanticScreenReader
    {
        static Task<bool> View(string uri)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri));
            Android.App.Application.Context.StartActivity(intent);
            return Task.FromResult(true);
        }

        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => View(uri.ToString());
        public Task<bool> OpenAsync(OpenFileRequest request) => View(request.File.FullPath);
        public Task<bool> TryOpenAsync(Uri uri) => View(uri.ToString());
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => View(uri.ToString());

        public Task RequestAsync(ShareTextRequest request) => Send(request.Text ?? request.Uri);
        public Task RequestAsync(ShareFileRequest request) => Send(request.File.FullPath);
        public Task RequestAsync(ShareMultipleFilesRequest request) => Send(string.Join(", ", request.Files.Select(f => f.FullPath)));

        static Task Send(string what)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
            intent.PutExtra("android.intent.extra.TEXT", what);
            Android.App.Application.Context.StartActivity(intent);
            Console.WriteLine($"I/ShareSheet: shared {what}");
            return Task.CompletedTask;
        }

        public void Announce(string text) => Console.WriteLine($"I/TalkBack: {text}");
    }
}

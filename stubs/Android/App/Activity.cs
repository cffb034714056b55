// Stand-in for Mono.Android's Android.App.Activity. The host drives its lifecycle (OnCreate, OnResume, ...);
// activities it starts for a result are answered as the stand-in user answers (Android.StandIn.AndroidHost).
namespace Android.App
{
    public class Activity : Android.Content.ContextWrapper
    {
        Android.Views.Window _window;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Application Application => (Application)Android.App.Application.Context;

        public override Android.Content.Context ApplicationContext => Android.App.Application.Context;

        public Android.Content.Intent Intent { get; set; } = new Android.Content.Intent(Android.Content.Intent.ActionMain);

        public Android.Views.Window Window => _window ??= new Android.Views.Window(this);

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public Android.Views.View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public void RunOnUiThread(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public virtual void StartActivityForResult(Android.Content.Intent intent, int requestCode)
        {
            StartActivity(intent);
            // The result comes from AndroidHost at once and is posted to the UI thread, instead of
            // coming from the started activity when it finishes.
            var granted = Android.StandIn.AndroidHost.AnswerActivityRequest(intent, out var data);
            RunOnUiThread(() => OnActivityResult(requestCode, granted ? Result.Ok : Result.Canceled, data));
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Android.StandIn.AndroidHost.RequestPermissions(permissions);
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>
        /// Only sets IsFinishing; unlike Android, the activity is not closed and no lifecycle
        /// callbacks run.
        /// </summary>
        public void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnRestart() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Android.Content.Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
    }
}

// Stand-in for MAUI's Android-only Microsoft.Maui.LifecycleEvents.AndroidLifecycle: the Android lifecycle events.
namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycle
    {
        public delegate void OnCreate(Android.App.Activity activity, Android.OS.Bundle savedInstanceState);
        public delegate void OnResume(Android.App.Activity activity);
        public delegate void OnPause(Android.App.Activity activity);
    }
}

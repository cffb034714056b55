// Stand-in for the Plugin.Firebase package (not served here), written from its callers.

using Android.App;

namespace Plugin.Firebase.Core.Platforms.Android;

public static class CrossFirebase
{
    /// <summary>
    /// Starts the default Firebase app for the activity.
    /// </summary>
    public static void Initialize(Activity activity) => global::Firebase.FirebaseApp.InitializeApp(activity);
}

// Stand-in for the Plugin.Firebase package (not served here), written from its callers.

using Android.App;

namespace Plugin.Firebase.Analytics;

public static class FirebaseAnalyticsImplementation
{
    /// <summary>
    /// Starts analytics for the activity; nothing is sent anywhere.
    /// </summary>
    public static void Initialize(Activity activity) => global::Firebase.Analytics.FirebaseAnalytics.GetInstance(activity);
}

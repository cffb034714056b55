// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

using Android.Content;
using Android.OS;

namespace Firebase.Analytics;

/// <summary>
/// Analytics for the app. It takes every call and sends nothing anywhere.
/// </summary>
public sealed class FirebaseAnalytics : Java.Lang.Object
{
    private static readonly Lazy<FirebaseAnalytics> Default = new(() => new FirebaseAnalytics());

    private FirebaseAnalytics()
    {
    }

    public static FirebaseAnalytics GetInstance(Context context) => Default.Value;

    public void SetAnalyticsCollectionEnabled(bool enabled)
    {
    }

    public void SetSessionTimeoutDuration(long milliseconds)
    {
    }

    public void SetUserId(string id)
    {
    }

    public void SetUserProperty(string name, string value)
    {
    }

    public void LogEvent(string name, Bundle parameters)
    {
    }
}

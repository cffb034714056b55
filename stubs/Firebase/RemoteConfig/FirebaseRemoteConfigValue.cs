// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

namespace Firebase.RemoteConfig;

/// <summary>
/// The value of a key that remote config has no value for: Firebase's static default, "" as text and 0
/// as a number.
/// </summary>
internal sealed class FirebaseRemoteConfigValue : Java.Lang.Object, IFirebaseRemoteConfigValue
{
    public static readonly FirebaseRemoteConfigValue StaticDefault = new();

    private FirebaseRemoteConfigValue()
    {
    }

    public long AsLong() => 0;

    public string AsString() => string.Empty;
}

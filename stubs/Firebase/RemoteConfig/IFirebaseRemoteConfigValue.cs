// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

namespace Firebase.RemoteConfig;

/// <summary>
/// One remote config value, read as the type the caller wants.
/// </summary>
public interface IFirebaseRemoteConfigValue
{
    long AsLong();

    string AsString();
}

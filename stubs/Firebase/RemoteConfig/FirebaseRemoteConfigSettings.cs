// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

namespace Firebase.RemoteConfig;

/// <summary>
/// How often remote config may fetch. Nothing is fetched here, so the settings are only taken.
/// </summary>
public class FirebaseRemoteConfigSettings : Java.Lang.Object
{
    private FirebaseRemoteConfigSettings()
    {
    }

    public class Builder : Java.Lang.Object
    {
        public Builder SetMinimumFetchIntervalInSeconds(long seconds) => this;

        public FirebaseRemoteConfigSettings Build() => new();
    }
}

// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

namespace Firebase.RemoteConfig;

/// <summary>
/// Remote config of a Firebase app. No server can be reached here: a fetch brings nothing, so every
/// key answers with its default.
/// </summary>
public class FirebaseRemoteConfig : Java.Lang.Object
{
    private static readonly Dictionary<FirebaseApp, FirebaseRemoteConfig> Instances = new();

    private FirebaseRemoteConfig()
    {
    }

    public static FirebaseRemoteConfig GetInstance(FirebaseApp app)
    {
        lock (Instances)
        {
            if (!Instances.TryGetValue(app, out var config))
                Instances[app] = config = new FirebaseRemoteConfig();
            return config;
        }
    }

    public System.Threading.Tasks.Task SetConfigSettingsAsync(FirebaseRemoteConfigSettings settings)
        => System.Threading.Tasks.Task.CompletedTask;

    /// <summary>
    /// Completes at once: nothing was fetched, so nothing new was activated.
    /// </summary>
    public Android.Gms.Tasks.Task FetchAndActivate() => Android.Gms.Tasks.Tasks.ForResult(null);

    /// <summary>
    /// The app sets no defaults of its own, so every key gives Firebase's static default.
    /// </summary>
    public IFirebaseRemoteConfigValue GetValue(string key) => FirebaseRemoteConfigValue.StaticDefault;
}

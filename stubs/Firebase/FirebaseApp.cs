// Stand-in for the Firebase bindings for Android (not served here), written from their callers.

using Android.Content;

namespace Firebase;

/// <summary>
/// The app's Firebase project. On a phone the default app starts with the process, so
/// <see cref="Instance"/> is there before InitializeApp runs; so it is here.
/// </summary>
public class FirebaseApp : Java.Lang.Object
{
    private static readonly Lazy<FirebaseApp> DefaultApp = new(() => new FirebaseApp());

    private FirebaseApp()
    {
    }

    public static FirebaseApp Instance => DefaultApp.Value;

    public static FirebaseApp InitializeApp(Context context) => DefaultApp.Value;
}

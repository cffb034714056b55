// Stand-in for MAUI's Android-only Microsoft.Maui.Authentication.WebAuthenticatorCallbackActivity: the activity that
// receives the sign-in redirect.
namespace Microsoft.Maui.Authentication
{
    public abstract class WebAuthenticatorCallbackActivity : Android.App.Activity
    {
    }
}

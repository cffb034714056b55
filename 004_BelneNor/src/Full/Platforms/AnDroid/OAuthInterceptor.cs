/*
 * Receives the browser redirect that ends an OAuth sign-in. The MAUI
 * WebAuthenticatorCallbackActivity base passes the callback URI back to the waiting
 * WebAuthenticator call.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Microsoft.Maui.Authentication;

namespace BelneNor.Full.Platforms.AnDroid
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack and SingleTop avoids stacked copies.
    /// Android combines the data attributes, so any listed scheme matches with any listed path.
    /// </summary>
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "com.syrinia.expresslabels", "oob", "boxsdk-box-client-id-placeholder" },
        DataPaths = new[] { "/oauth2redirect", "//oauth2redirect", "/localhost", "/boxsdkoauth2redirect" })]
    public class OAuthInterceptor : WebAuthenticatorCallbackActivity
    {

    }
}

// Stand-in for MAUI's Android WebAuthenticator: the browser in which the user signs in to a cloud provider, and the
// provider's sign-in behind it (neither is rebuilt here). The browser is started at the sign-in page (an intent the
// host records); the stand-in user then signs in, and the provider sends the browser back to the app's callback with
// an access token it issues, as a redirect that carries the tokens (#access_token=…&token_type=bearer&expires_in=…),
// or closes the browser when BELNENOR_ANDROID_USER=decline, which MAUI reports as a cancelled task.
using System.Security.Cryptography;
using System.Web;
using Microsoft.Maui.Authentication;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidWebAuthenticator : IWebAuthenticator
    {
        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
            => AuthenticateAsync(webAuthenticatorOptions, CancellationToken.None);

        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions, CancellationToken cancellationToken)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            intent.PutExtra("uri", webAuthenticatorOptions.Url.ToString());
            Android.App.Application.Context.StartActivity(intent);
            if (!Android.StandIn.AndroidHost.UserAgrees)
                return Task.FromCanceled<WebAuthenticatorResult>(new CancellationToken(true));
            var properties = new Dictionary<string, string>
            {
                ["access_token"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20)),
                ["token_type"] = "bearer",
                ["expires_in"] = "14400",
            };
            if (HttpUtility.ParseQueryString(webAuthenticatorOptions.Url.Query)["state"] is { } state)
                properties["state"] = state;
            Console.WriteLine($"I/Browser: signed in at {webAuthenticatorOptions.Url.GetLeftPart(UriPartial.Path)}");
            return Task.FromResult(new WebAuthenticatorResult(properties));
        }
    }
}

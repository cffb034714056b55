/*
 * Signs in through the system browser and turns the provider's redirect into a
 * CloudProviderTokenData. BeginSignIn builds the authorize URL from the provider settings and
 * waits for WebAuthenticator to return. If the redirect holds an access token, that token is used
 * as it is; otherwise the redirect's code is posted to the token endpoint. The result reaches the
 * caller only through the three callbacks, so they must be set before BeginSignIn runs.
 * RefreshTokensAsync uses the same token request with a refresh grant.
 */
using System.Net.Http;
using BelneNor.Data;
using Microsoft.Maui.Authentication;
using Newtonsoft.Json.Linq;
using SyranexWebAPI.Models;

namespace BelneNor.OAuth
{
    /// <summary>
    /// Signs the user in to a cloud storage provider with the provider's OAuth settings
    /// (<see cref="CloudAppConstants.StorageProviders"/>) in the system browser, through MAUI's WebAuthenticator
    /// (OAuthInterceptor takes the redirect to the provider's RedirectUrl). The redirect carries the provider's tokens,
    /// or a code that is exchanged for them at the provider's AccessTokenUrl.
    /// </summary>
    internal class OAuthAuthenticator : IAuthenticator
    {
        /// <summary>
        /// One client, shared by every instance, sends all the token requests.
        /// </summary>
        private static readonly HttpClient _httpClient = new();
        private readonly StorageProviderModel _storageProvider;

        public OAuthAuthenticator(StorageProviderModel storageProvider)
        {
            _storageProvider = storageProvider;
        }

        public StorageProviderType StorageProviderType => _storageProvider.StorageProviderType;

        public Action<CloudProviderTokenData> OnAuthenticationCompleted { get; set; }

        public Action<string, Exception> OnAuthenticationFailed { get; set; }

        public Action OnAuthenticationCanceled { get; set; }

        /// <summary>
        /// Being async void, this hands nothing back to await. Each outcome, including every
        /// exception, reaches the caller only through a callback, and an outcome whose callback is
        /// null is dropped.
        /// </summary>
        public async void BeginSignIn()
        {
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    ["client_id"] = _storageProvider.ClientId,
                    ["redirect_uri"] = _storageProvider.RedirectUrl,
                    ["response_type"] = "code",
                    ["scope"] = _storageProvider.Scope,
                };
                // The provider's extra parameters are applied after the defaults and replace any
                // with the same key; for example, a provider that sets "scope" overrides the scope
                // set above.
                foreach (var parameter in _storageProvider.AuthQueryParameters ?? new Dictionary<string, string>())
                {
                    parameters[parameter.Key] = parameter.Value;
                }

                // FormUrlEncodedContent percent-encodes the keys and values into the query string.
                var authorizeUrl = new Uri($"{_storageProvider.AuthorizeUrl}?{await new FormUrlEncodedContent(parameters).ReadAsStringAsync()}");
                var result = await WebAuthenticator.Default.AuthenticateAsync(authorizeUrl, new Uri(_storageProvider.RedirectUrl));

                // ExpiresIn becomes the seconds left from now, truncated: an expiry one hour ahead
                // gives 3600. No expiry gives 0. Without an access token the "code" property is
                // exchanged, and a missing code throws, which is reported as a failure.
                var token = result.AccessToken != null
                    ? new CloudProviderTokenData(StorageProviderType, result.AccessToken, result.RefreshToken, true)
                    {
                        ExpiresInSeconds = result.ExpiresIn is { } expiresIn ? (int)(expiresIn - DateTimeOffset.UtcNow).TotalSeconds : 0
                    }
                    : await RequestTokensAsync(new Dictionary<string, string>
                    {
                        ["grant_type"] = "authorization_code",
                        ["code"] = result.Properties["code"],
                        ["redirect_uri"] = _storageProvider.RedirectUrl,
                    }, null);

                OnAuthenticationCompleted?.Invoke(token);
            }
            catch (TaskCanceledException)
            {
                OnAuthenticationCanceled?.Invoke();
            }
            catch (Exception e)
            {
                OnAuthenticationFailed?.Invoke($"Signing in to {_storageProvider.StorageProviderName} failed.", e);
            }
        }

        /// <summary>
        /// The old refresh token is passed along so that it is kept when the provider sends no new
        /// one.
        /// </summary>
        public Task<CloudProviderTokenData> RefreshTokensAsync(string refreshToken)
        {
            return RequestTokensAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
            }, refreshToken);
        }

        /// <summary>
        /// Asks the provider's token endpoint for tokens; a provider that sends no new refresh token keeps the old one.
        /// </summary>
        private async Task<CloudProviderTokenData> RequestTokensAsync(Dictionary<string, string> parameters, string refreshToken)
        {
            // TokenQueryParameters are applied after client_id and the grant parameters, so they
            // override any of them with the same key.
            parameters["client_id"] = _storageProvider.ClientId;
            foreach (var parameter in _storageProvider.TokenQueryParameters ?? new Dictionary<string, string>())
            {
                parameters[parameter.Key] = parameter.Value;
            }

            var response = await _httpClient.PostAsync(_storageProvider.AccessTokenUrl, new FormUrlEncodedContent(parameters));
            // A non-success status throws. During sign-in this becomes a failure callback; from
            // RefreshTokensAsync it goes to the caller.
            response.EnsureSuccessStatusCode();
            var tokens = JObject.Parse(await response.Content.ReadAsStringAsync());

            // A missing expires_in gives 0. A missing refresh_token falls back to the one passed
            // in, which is null for a code exchange.
            return new CloudProviderTokenData(StorageProviderType, (string)tokens["access_token"], (string)tokens["refresh_token"] ?? refreshToken, true)
            {
                ExpiresInSeconds = (int?)tokens["expires_in"] ?? 0
            };
        }
    }
}

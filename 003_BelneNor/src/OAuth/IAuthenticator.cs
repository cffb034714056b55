/*
 * Handles cloud sign-in for one StorageProviderType. BeginSignIn returns void, so outcomes arrive
 * through the completed, failed or canceled callbacks, and RefreshTokensAsync returns new token
 * data from a refresh token.
 */
using SyranexWebAPI.Models;
using BelneNor.Data;

namespace BelneNor.OAuth
{
    internal interface IAuthenticator
    {
        StorageProviderType StorageProviderType { get; }
        Action<CloudProviderTokenData> OnAuthenticationCompleted { get; set; }
        Action<string, Exception> OnAuthenticationFailed { get; set; }
        Action OnAuthenticationCanceled { get; set; }

        void BeginSignIn();
        Task<CloudProviderTokenData> RefreshTokensAsync(string refreshToken);
    }
}

using SyranexWebAPI.Models;
using BelneNor.Data;
using CymeNia.Common;
using CymeNia.Logging;
using SimpleInjector;

namespace BelneNor.OAuth
{
    /// <summary>
    /// Signs the user in to a cloud storage provider through the provider's authenticator (the
    /// <see cref="IAuthenticator"/> registered for it) and keeps the token it hands back in
    /// <see cref="CloudProviderTokenManager.CloudProviderTokens"/>, where the cloud file service takes it from.
    /// </summary>
    internal class AuthenticationManager
    {
        /// <summary>
        /// How a sign-in ended.
        /// </summary>
        public enum AuthenticationResult
        {
            Successful,
            Cancelled,
            Failed
        }

        public static AuthenticationManager Instance { get; } = new AuthenticationManager();

        /// <summary>
        /// A token already kept for the provider (from this session or remembered from an earlier one) is
        /// used as it is; otherwise the provider's authenticator signs the user in, and this returns once
        /// it reports back. A provider without an authenticator fails.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateForProviderAsync(StorageProviderType storageProviderType)
        {
            if (CloudProviderTokenManager.CloudProviderTokens.Any(t => t.StorageProvider == storageProviderType))
            {
                return AuthenticationResult.Successful;
            }

            var authenticator = FindAuthenticator(storageProviderType);
            if (authenticator == null)
            {
                ProxyLogger.Instance.Warn(GetType(), $"No authenticator for cloud provider {storageProviderType}.");
                return AuthenticationResult.Failed;
            }

            var completion = new TaskCompletionSource<AuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            authenticator.OnAuthenticationCompleted = token =>
            {
                CloudProviderTokenManager.CloudProviderTokens.Add(token);
                completion.TrySetResult(AuthenticationResult.Successful);
            };
            authenticator.OnAuthenticationFailed = (message, exception) =>
            {
                ProxyLogger.Instance.Error(GetType(), exception, message);
                completion.TrySetResult(AuthenticationResult.Failed);
            };
            authenticator.OnAuthenticationCanceled = () => completion.TrySetResult(AuthenticationResult.Cancelled);

            authenticator.BeginSignIn();
            return await completion.Task;
        }

        private static IAuthenticator FindAuthenticator(StorageProviderType storageProviderType)
        {
            try
            {
                return DI.Container.GetAllInstances<IAuthenticator>().FirstOrDefault(a => a.StorageProviderType == storageProviderType);
            }
            catch (ActivationException)
            {
                // No authenticator is registered at all.
                return null;
            }
        }
    }
}

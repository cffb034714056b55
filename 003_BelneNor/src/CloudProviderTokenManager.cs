using System.Collections.ObjectModel;
using System.Collections.Specialized;
using SyranexWebAPI.Models;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Data;
using BelneNor.Messages;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using CymeNia.Logging;

namespace BelneNor
{
    /// <summary>
    /// Manages the cloud provider tokens in the application
    /// </summary>
    internal static class CloudProviderTokenManager
    {
        #region Private Members

        // Prefix for persisting cloud provider tokens to disk.
        private const string CloudTokenDiskCacheKeyPrefix = "app_cloudProviderDiskTokenKey";

        // Cached reference to the CloudProviderTokens observable collection
        private static ObservableCollection<CloudProviderTokenData> _cloudProviderTokens;

        /// <summary>
        /// On iOS tokens go through Settings instead of SecureStorage; every read, write and
        /// removal must branch the same way or the two stores drift apart.
        /// </summary>
        private static readonly bool _isiOs = DeviceInfo.Platform == DevicePlatform.iOS;

        #endregion

        #region Properties

        /// <summary>
        /// The list of cloud provider tokens. Tokens that persist across sessions
        /// will persist across application restarts.
        /// </summary>
        public static ObservableCollection<CloudProviderTokenData> CloudProviderTokens
        {
            get
            {
                // Only create the list once
                if (_cloudProviderTokens == null)
                {
                    // The handler is attached once, when the collection is first created, so every
                    // later change is persisted.
                    _cloudProviderTokens = new ObservableCollection<CloudProviderTokenData>();

                    // Persist the collection anytime the changes
                    _cloudProviderTokens.CollectionChanged += CloudProviderTokens_CollectionChanged;
                }

                return _cloudProviderTokens;
            }
        }
        #endregion
        #region Messages
        public const string CloudProviderTokenCollectionChangedMessage = "Cloud provider token collection changed message";
        #endregion

        #region Methods

        /// <summary>
        /// Restores cloud provider token session from disk (if any)
        /// </summary>
        public static async Task RestoreCloudProviderSessionTokens()
        {
            // A failure stops the loop, so later providers are not restored and session tokens are
            // not cleared; it is only logged.
            try
            {
                // Loop for all storage provider types
                foreach (var storageProvider in Enum.GetValues(typeof(StorageProviderType)).Cast<StorageProviderType>())
                {
                    // One storage key per provider type, such as the prefix followed by the enum
                    // name, so renaming an enum member orphans its saved token.
                    var diskCacheKey = CloudTokenDiskCacheKeyPrefix + storageProvider.ToString();
                    byte[] data = null;

                    // Read data
                    var tokenInString = _isiOs ? Settings.GetSettings(diskCacheKey, (string) null) : await SecureStorage.GetAsync(diskCacheKey);
                    if(tokenInString != null)
                        data = JsonConvert.DeserializeObject<byte[]>(tokenInString);

                    // Deserialize is also reached with null data when nothing is stored for a
                    // provider; only a non-null result is added.
                    var newTokenData = CloudProviderTokenData.Deserialize(data);
                    if (newTokenData != null)
                    {
                        // Adding raises CollectionChanged, which compares against the stored copy
                        // and writes only if it differs, so reloading unchanged tokens does not
                        // rewrite storage.
                        if (!CloudProviderTokens.Contains(newTokenData))
                        {
                            CloudProviderTokens.Add(newTokenData);
                        }
                    }

                    // Trim disposable memory references
                    data = null;
                }

                // Delete all session tokens
                ClearCloudProviderSessionTokens();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Warn("Failed to restore cloud provider session tokens.", ex);
            }
        }

        /// <summary>
        /// Sign out from the specified cloud provider
        /// </summary>
        /// <param name="storageProvider">Cloud service provider</param>
        /// <returns>True if logout succeeds, false if the sign out process fails</returns>
        public static bool LogoutFromCloudProvider(StorageProviderType storageProvider)
        {
            try
            {
                // Removing from the collection is what deletes the stored key and notifies the
                // app, through the CollectionChanged handler.
                RemoveStoredProviderToken(storageProvider);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false instead of being thrown to the
                // caller.
                ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Failed to sign out of cloud provider.");

                return false;
            }
        }

        public static void RemoveStoredProviderToken(StorageProviderType storageProvider)
        {
            var tokenToRemove = CloudProviderTokens.FirstOrDefault(c => c.StorageProvider == storageProvider);
            // When no token matches, Remove is given null and finds nothing, so the collection and
            // storage stay unchanged.
            CloudProviderTokens.Remove(tokenToRemove);
        }

        /// <summary>
        /// Deletes all cloud provider tokens that only persist during a single session
        /// </summary>
        private static void ClearCloudProviderSessionTokens()
        {
            // ToList takes a copy first, because each logout removes from the collection being
            // filtered and would otherwise change it during enumeration.
            foreach (var token in CloudProviderTokens.Where(c => !c.PersistAcrossSessions).ToList())
            {
                LogoutFromCloudProvider(token.StorageProvider);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Save the cloud provider token collection to disk
        /// </summary>
        private static async void CloudProviderTokens_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only tokens marked to persist across sessions are written; session-only tokens live
            // in memory alone.
            if (e.NewItems != null)
            {
                // Save all the cloud provider tokens that can go across sessions
                foreach (CloudProviderTokenData newItem in e.NewItems.OfType<CloudProviderTokenData>().Where(newItem => newItem.PersistAcrossSessions))
                {
                    var providerKey=CloudTokenDiskCacheKeyPrefix + newItem.StorageProvider.ToString();
                    CloudProviderTokenData existingStoredToken = null;
                    try
                    {
                        // First, only write data if the serialized binary data is different
                        // - this will help to reduce the cases where the cloud provider access
                        // token is refreshed needlessly
                        var stringValue = _isiOs ? Settings.GetSettings(providerKey, (string) null) : await SecureStorage.GetAsync(providerKey);
                        // A missing key reads as null and is passed through as null data; any
                        // failure to read or parse falls to the catch and the token is simply
                        // written again.
                        existingStoredToken = CloudProviderTokenData.Deserialize(stringValue == null ? null : JsonConvert.DeserializeObject<byte[]>(stringValue));
                    }
                    catch
                    {
                        // Do nothing - just want to overwrite the disk cached data
                    }

                    // Writes only when nothing readable is stored or the stored token differs, so
                    // re-adding an unchanged token leaves the stored entry as it is.
                    if (existingStoredToken == null ||
                        !existingStoredToken.Equals(newItem))
                    {
                        var serializedData = JsonConvert.SerializeObject(newItem.Serialize());

                        if (_isiOs)
                        {
                            Settings.SetSettings(providerKey, serializedData);
                        }
                        else
                        {
                            await SecureStorage.SetAsync(providerKey, serializedData);
                        }
                    }

                    existingStoredToken = null;
                }
            }

            if (e.OldItems != null) // There are removed objects - clean up
            {
                var newOrUpdatedProviders = e.NewItems == null ? new List<StorageProviderType>() : e.NewItems.Cast<CloudProviderTokenData>().Select(newItem => newItem.StorageProvider).ToList();
                foreach (CloudProviderTokenData oldItem in e.OldItems.OfType<CloudProviderTokenData>().Where(oldItem => !newOrUpdatedProviders.Contains(oldItem.StorageProvider)))
                {
                    if(_isiOs)
                    {
                        Settings.Remove(CloudTokenDiskCacheKeyPrefix + oldItem.StorageProvider.ToString());
                    }
                    else
                    {
                        // A removal whose provider also appears among the added items is a replace
                        // of that provider's token; its key was just rewritten above, so it is
                        // kept rather than deleted.
                        SecureStorage.Remove(CloudTokenDiskCacheKeyPrefix + oldItem.StorageProvider.ToString());
                    }
                }
            }

            // Sent after every change, including ones that skipped the write or removal, so
            // listeners re-read the whole list.
            WeakReferenceMessenger.Default.Send(new Messages.CloudProviderTokenCollectionChangedMessage());
        }

        #endregion
    }
}

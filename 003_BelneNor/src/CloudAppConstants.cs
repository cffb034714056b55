/*
 * Holds the app's fixed configuration in one static class: endpoint addresses and keys, a set of
 * message-name strings, and the list of cloud storage providers with the OAuth settings each one
 * signs in with. Everything is reached through static members, so there is no instance and no call
 * order to respect. The one subtle point is that the provider list is built in a static field
 * initializer that reads private client ID constants declared at the end of the class.
 */
using SyranexWebAPI.Models;
using System.Collections.Generic;

namespace BelneNor
{
    public static class CloudAppConstants
    {
        /// <summary>
        /// Expression-bodied properties return the same literal on every read, so these three
        /// cannot be reassigned at run time, unlike the public static fields further down.
        /// </summary>
        public static string CloudProviderBaseUrl => "https://enterprise-mobile.example";

        public static string AzureFunctionsBaseUrl => "https://labels-service-funcs.example/api";

        public static string AzureFunctionsKey => "YOUR_AZURE_FUNCTIONS_KEY";

        /// <summary>
        /// These message names are const, so their values are copied into every calling assembly at
        /// compile time; changing one means rebuilding the code that uses it, and a sender and a
        /// listener only match when both use the same constant.
        /// </summary>
        public const string AppleICloudDocumentLoadedMessage = "DocumentLoaded";
        public const string AppleICloudDocumentFailedToLoadMessage = "DocumentFailedToLoad";
        public const string AppleICloudDisplayLabelPickerMessage = "DisplayLabelPicker";
        public const string AppleICloudDisplayTemplatePickerMessage = "DisplayTemplatePicker";
        public const string AppleICloudDisplayCsvPickerMessage = "DisplayCsvPicker";
        public const string AppleICloudDisplayFontPickerMessage = "DisplayFontPicker";
        public const string AppleICloudDisplayImagePickerMessage = "DisplayImagePicker";
        public const string AppleICloudDisplayCustomPartPickerMessage = "DisplayCustomPartPicker";

        /// <summary>
        /// Declared as IEnumerable but backed by a List, so callers enumerate the providers in the
        /// order written here, and the field itself is readonly. The initializer reads the client
        /// ID constants declared below; this works despite their later position only because they
        /// are const, since a static readonly field declared later would still be null when this
        /// list is built.
        /// </summary>
        public static readonly IEnumerable<StorageProviderModel> StorageProviders = new List<StorageProviderModel>
        {
            new ()
            {
                // Each entry pairs a provider type with its display name, menu icon, OAuth client
                // ID, scope, redirect URI, authorize endpoint and token endpoint. Only the Dropbox
                // entry adds extra authorize query parameters, and only the Box entry adds extra
                // token query parameters. The last entry sets only type, name and icon, so its
                // OAuth fields keep whatever defaults the model gives them.
                StorageProviderType = StorageProviderType.Dropbox,
                StorageProviderName = "Dropbox",
                Icon = "menu_btn_dropbox.png",
                ClientId = _dropboxClientId,
                Scope = "account_info.read sharing.read files.metadata.read files.content.read",
                RedirectUrl = $"com.bradycorp.expresslabels:/oauth2redirect/dropbox",
                AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize",
                AccessTokenUrl = "https://www.dropbox.com/oauth2/token",
                AuthQueryParameters = new Dictionary<string, string>() { { "token_access_type", "offline" } }
            },
            new ()
            {
                StorageProviderType = StorageProviderType.Google,
                StorageProviderName = "Google Drive",
                Icon = "menu_btn_drive.png",
                ClientId = _googleDriveClientId,
                Scope = "https://www.googleapis.com/auth/drive.readonly profile",
                RedirectUrl = $"com.bradycorp.expresslabels:/oauth2redirect/google",
                AuthorizeUrl = "https://accounts.google.com/o/oauth2/auth",
                AccessTokenUrl = "https://accounts.google.com/o/oauth2/token"
            },
            new ()
            {
                StorageProviderType = StorageProviderType.OneDrive,
                StorageProviderName = "OneDrive",
                Icon = "menu_btn_onedrive.png",
                ClientId = _oneDriveClientId,
                Scope = "openid offline_access User.Read Files.Read Files.Read.All",
                RedirectUrl = $"com.bradycorp.expresslabels://oauth2redirect/microsoft",
                AuthorizeUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
                AccessTokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token"
            },
            new ()
            {
                StorageProviderType = StorageProviderType.Box,
                StorageProviderName = "Box",
                Icon = "menu_btn_box.png",
                ClientId = _boxClientId,
                Scope = "root_readwrite", //To write or delete files and folders in a user's account, you'll need the whole root_readwrite scope or the root_readwrite and manage_managed_users scopes when writing to a managed user's account.
                RedirectUrl = $"com.bradycorp.expresslabels://oauth2redirect/box",
                AuthorizeUrl = "https://account.box.com/api/oauth2/authorize",
                AccessTokenUrl = "https://api.box.com/oauth2/token",
                TokenQueryParameters = new Dictionary<string, string>() { { "client_secret", string.Empty } }
            },
            new()
            {
                StorageProviderType = StorageProviderType.FlukeLinkWareLive,
                StorageProviderName = "Fluke Networks LinkWare Live",
                Icon = "menu_btn_fluke.png",
            }
        };

        /// <summary>
        /// Unlike the properties above, these are plain public static fields, so any code can
        /// overwrite them at run time and later readers see the new value.
        /// </summary>
        public static string FileUploadBaseUrl = "https://file-upload-api.example/api";

        public static string TutorialVideosUrl = "https://www.youtube.com/playlist?list=YOUR_PLAYLIST_ID";

        public static string VoiceUrl = "https://labelintent.example/api/v2/generatelabeldata";
        public static string VoiceSubscriptionKey = "YOUR_VOICE_SUBSCRIPTION_KEY";
        public static string RayGunApiKey = "YOUR_RAYGUN_API_KEY";

        /// <summary>
        /// The Google Drive, OneDrive, Dropbox and Box client IDs are read by the provider entries
        /// above; as consts they are inlined there at compile time.
        /// </summary>
        private const string _googleDriveClientId = "YOUR_GOOGLE_DRIVE_CLIENT_ID";
        private const string _oneDriveClientId = "YOUR_ONEDRIVE_CLIENT_ID";
        private const string _dropboxClientId = "YOUR_DROPBOX_CLIENT_ID";
        private const string _baiduClientId = "YOUR_BAIDU_CLIENT_ID";
        private const string _baiduClientSecret = "YOUR_BAIDU_CLIENT_SECRET";
        private const string _boxClientId = "YOUR_BOX_CLIENT_ID";
        private const string _voiceUrl = "https://labelintent.example/api/v2/generatelabeldata";
        private const string _voiceSubscriptionKey = "YOUR_VOICE_SUBSCRIPTION_KEY";
        private const string _rayGunApiKey = "YOUR_RAYGUN_API_KEY";
    }
}

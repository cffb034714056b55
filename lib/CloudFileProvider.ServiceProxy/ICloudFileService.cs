using SyranexWebAPI.Models;

namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// Files of a cloud storage provider, reached with the access token of the user's sign-in.
/// </summary>
public interface ICloudFileService : IFileService
{
    /// <summary>
    /// Access token sent with every request.
    /// </summary>
    string Token { get; set; }

    new StorageProviderType StorageProvider { get; set; }

    new IEnumerable<string> RootFolderPath { get; set; }

    new IEnumerable<string> DefaultFolderPath { get; set; }
}

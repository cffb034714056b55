using System.Collections.ObjectModel;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy.RequestObjects;

namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// A store of files: the device's own, a cloud provider's, or a single picked file.
/// </summary>
public interface IFileService
{
    StorageProviderType StorageProvider { get; }

    /// <summary>
    /// Breadcrumb segments of the topmost folder the user may browse.
    /// </summary>
    IEnumerable<string> RootFolderPath { get; }

    /// <summary>
    /// Breadcrumb segments of the folder a file browser opens first.
    /// </summary>
    IEnumerable<string> DefaultFolderPath { get; }

    Task<bool> FileExists(PathRequest request);

    /// <summary>
    /// Opens the file for reading; the caller disposes the stream.
    /// </summary>
    Task<Stream> OpenFile(PathRequest request);

    /// <summary>
    /// Gets the folder at the request's path, with its children when the request asks for them. A
    /// service without folders cannot answer.
    /// </summary>
    Task<FileModel> GetFolder(FolderRequest request)
    {
        return Task.FromException<FileModel>(new NotSupportedException($"{GetType().Name} has no folders to list."));
    }

    /// <summary>
    /// Splits a path into the folder names a breadcrumb shows, without the root ("/a/b" gives a, b).
    /// </summary>
    ObservableCollection<string> GetBreadcrumbPath(string path)
    {
        return FileServiceBase.GetBreadcrumbPath(path);
    }
}

// Stand-in for the client of the maker's cloud file web service, whose servers cannot be reached
// here: it serves the files of one folder of this machine, named by the environment variable
// CLOUD_FILE_SERVICE_FOLDER (by default the folder CloudFileService in the user's local
// application data). Cloud paths are "/"-rooted paths inside that folder.
using System.Net;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy.RequestObjects;

namespace CloudFileProvider.ServiceProxy;

public class CloudFileService : FileServiceBase, ICloudFileService
{
    public const string FolderSetting = "CLOUD_FILE_SERVICE_FOLDER";

    private readonly string _folder;
    private string _token;
    private StorageProviderType _storageProvider;
    private IEnumerable<string> _rootFolderPath;
    private IEnumerable<string> _defaultFolderPath;

    public string Token
    {
        get => _token;
        set
        {
            if (_token != value)
            {
                _token = value;
                OnPropertyChanged(nameof(Token));
            }
        }
    }

    public StorageProviderType StorageProvider
    {
        get => _storageProvider;
        set
        {
            if (_storageProvider != value)
            {
                _storageProvider = value;
                OnPropertyChanged(nameof(StorageProvider));
            }
        }
    }

    public IEnumerable<string> RootFolderPath
    {
        get => _rootFolderPath;
        set
        {
            if (value != _rootFolderPath)
            {
                _rootFolderPath = value;
                OnPropertyChanged(nameof(RootFolderPath));
            }
        }
    }

    public IEnumerable<string> DefaultFolderPath
    {
        get => _defaultFolderPath;
        set
        {
            if (value != _defaultFolderPath)
            {
                _defaultFolderPath = value;
                OnPropertyChanged(nameof(DefaultFolderPath));
            }
        }
    }

    /// <param name="baseAddress">Address of the web service; the stand-in does not use it.</param>
    public CloudFileService(string baseAddress)
    {
        string folder = Environment.GetEnvironmentVariable(FolderSetting);
        if (string.IsNullOrWhiteSpace(folder))
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CloudFileService");
        }

        _folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(_folder);
    }

    public Task<bool> FileExists(PathRequest request)
    {
        return Task.FromResult(File.Exists(LocalPath(request.Path)));
    }

    public async Task<Stream> OpenFile(PathRequest request)
    {
        string localPath = LocalPath(request.Path);
        if (!File.Exists(localPath))
        {
            throw await NotFound().ConfigureAwait(false);
        }

        return new FileStream(localPath, FileMode.Open, FileAccess.Read);
    }

    /// <summary>
    /// Gets the folder; its children come unless GetContents is false, folders first, one page of
    /// them when Page and PageSize are both given (Page counts from 1).
    /// </summary>
    public async Task<FileModel> GetFolder(FolderRequest request)
    {
        var directory = new DirectoryInfo(LocalPath(request.Path));
        if (!directory.Exists)
        {
            throw await NotFound().ConfigureAwait(false);
        }

        FileModel folder = ToFileModel(directory);
        if (request.GetContents == null || request.GetContents.Value)
        {
            IEnumerable<FileModel> contents = directory.EnumerateFileSystemInfos()
                                                       .Select(ToFileModel)
                                                       .OrderBy(f => !f.IsFolder)
                                                       .ThenBy(f => f.Path, StringComparer.Ordinal);
            if (request.Page.HasValue && request.PageSize.HasValue)
            {
                contents = contents.Skip((request.Page.Value - 1) * request.PageSize.Value).Take(request.PageSize.Value);
            }

            folder.Contents = contents.ToList();
        }

        return folder;
    }

    private string LocalPath(string cloudPath)
    {
        return Path.Combine(_folder, (cloudPath ?? string.Empty).TrimStart('/'));
    }

    private FileModel ToFileModel(FileSystemInfo info)
    {
        string cloudPath = "/" + Path.GetRelativePath(_folder, info.FullName).Replace(Path.DirectorySeparatorChar, '/');
        if (cloudPath == "/.")
        {
            cloudPath = "/";
        }

        bool isFolder = info is DirectoryInfo;
        return new FileModel
        {
            Id = cloudPath,
            Path = cloudPath,
            IsFolder = isFolder,
            Size = isFolder ? 0 : ((FileInfo)info).Length,
            ModifiedDate = info.LastWriteTime
        };
    }

    private static Task<FileServiceApiException> NotFound()
    {
        return FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound));
    }
}

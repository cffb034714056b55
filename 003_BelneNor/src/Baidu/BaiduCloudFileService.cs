using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;

namespace BelneNor.Baidu;

/// <summary>
/// Cloud file service backed by the Baidu client; Token is appended to each request and must be set
/// before any call.
/// </summary>
public class BaiduCloudFileService : FileServiceBase, ICloudFileService, IFileService
{
    private string _token; 
    private StorageProviderType _storageProvider;
    private IEnumerable<string> _rootFolderPath;
    private IEnumerable<string> _defaultFolderPath;
    private readonly BaiduFileServiceApiClient _fileServiceApiClient;

    public string Token
    {
        get => _token;
        set
        {
            // Raises change notification only on an actual change.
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
            // Reference comparison: a new sequence with equal items still counts as a change.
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

    public BaiduCloudFileService(string baseAddress)
    {
        var httpClient =
            new HttpClient
            {
                BaseAddress = baseAddress.EndsWith(@"/") ? new Uri(baseAddress) : new Uri(baseAddress + @"/")
            };
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        _fileServiceApiClient = new BaiduFileServiceApiClient(httpClient);
    }


    /// <summary>
    /// Does a file with the specified path exist
    /// </summary>
    /// <param name="request">Path request object containing the path</param>
    /// <returns><c>True</c> if the file exists, otherwise <c>false</c></returns>
    public async Task<bool> FileExists(PathRequest request)
    {
        // Missing files surface as a NotFound FileServiceApiException thrown by the client, not as
        // null, so that exception is what means false here.
        try
        {
            return await GetFileInfo(request).ConfigureAwait(false) != null;
        }
        catch (FileServiceApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
    }

    /// <summary>
    /// Does a folder exists with the specified path
    /// </summary>
    /// <param name="request">Path request object containing the path</param>
    /// <returns><c>True</c> if the folder exists, otherwise <c>false</c></returns>
    public Task<bool> FolderExists(PathRequest request)
    {
        throw new NotImplementedException();
    }


    /// <summary>
    /// Gets the file info for the specified path.
    /// </summary>
    /// <param name="request">Path request object containing the path</param>
    /// <returns><c>FileModel</c> file info for the specified path only</returns>
    public async Task<FileModel> GetFileInfo(PathRequest request)
    {
        return await _fileServiceApiClient.GetFileInfo(request.Path, Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the folder at the specified path together with its contents
    /// </summary>
    /// <param name="request">Folder request object containing the path</param>
    /// <returns><c>FileModel</c> of the folder</returns>
    public async Task<FileModel> GetFolder(FolderRequest request)
    {
        // A null GetContents means contents are fetched; the folder path must resolve to a folder
        // or NotFound is thrown.
        return await _fileServiceApiClient.GetFileModelForFileOrFolderByPath(request.Path, request.GetContents == null || request.GetContents.Value,
                                                                             true, Token, request.Page, request.PageSize).ConfigureAwait(false);
    }

    public async Task<IEnumerable<StorageProviderModel>> GetStorageProviders()
    {
        return await _fileServiceApiClient.GetStorageProviders();
    }

    /// <summary>
    /// Stream contents of the file at the given path.
    /// </summary>
    /// <param name="request">Path request object model</param>
    /// <returns>Stream containing file contents</returns>
    public async Task<System.IO.Stream> OpenFile(PathRequest request)
    {
        return await _fileServiceApiClient.GetFile(request.Path, Token).ConfigureAwait(false);
    }

    public async Task<PingModel> Ping()
    {
        return await _fileServiceApiClient.Ping(Token).ConfigureAwait(false);
    }

    public Task<string> GetCsValue()
    {
        throw new NotImplementedException();
    }
}

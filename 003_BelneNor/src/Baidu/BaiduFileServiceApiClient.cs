/*
 * Resolves slash-separated paths against the Baidu REST file API, which lists folders by directory
 * and fetches metadata by fs_id. A path lookup lists the parent folder and picks the last segment
 * by name. A download resolves the path to an fs_id, asks for metadata with a download link, then
 * fetches that link as a stream. Every request goes through SendRequest, which deserializes JSON,
 * follows 3xx responses and turns failures into FileServiceApiException. Missing items surface as
 * NotFound. The access token travels in the query string on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;

namespace BelneNor.Baidu;

public class BaiduFileServiceApiClient
{
    /// <summary>
    /// Synthetic root. Its Path "/" is both the marker inserted as the first path segment and the
    /// prefix stripped again in GetFileListByFolderPath. Callers get copies of it, because Contents
    /// is assigned on the returned model.
    /// </summary>
    private static readonly FileModel _myDriveFolder = new() { Id = "root", IsFolder = true, Path = @"/" };

    private readonly HttpClient _httpClient;

    public BaiduFileServiceApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<IEnumerable<StorageProviderModel>> GetStorageProviders()
    {
       throw new NotImplementedException();
    }

    public async Task<PingModel> Ping(string token)
    {
        // Only success matters here: the quota body is discarded, and any failure throws from
        // SendRequest before a PingModel is built.
        var requestUri = "/api/quota?access_token="+token;
        await SendRequest<BaiduQuotaResponse>(requestUri,  null, HttpMethod.Get).ConfigureAwait(false);
        return new PingModel
        {
            DateTime = DateTime.Now,
            StorageProviderType = StorageProviderType.BaiduCloud.ToString()
        };
    }

    /// <summary>
    /// Gets the content of the file or folder at the path specifed
    /// </summary>
    public async Task<FileModel> GetFileModelForFileOrFolderByPath(string path, bool getContents, bool mustBeFolder,
                                                                   string token, int? page = null, int? pageSize = null)
    {
        FileModel rootFile = null;
        // Null, empty or whitespace paths are all treated as the root.
        if (string.IsNullOrWhiteSpace(path))//path is empty, then root
        {
            path = string.Empty;
        }
        var pathSegments = path.GetPathSegments().ToList();
        // Empty segments are dropped, so doubled or trailing slashes do not create blank names.
        pathSegments = pathSegments.Where(x => !string.IsNullOrEmpty(x)).ToList();

        // For the root, "/" is added so that pathSegments[0] exists for the checks below.
        if (pathSegments.Count == 0) //Root
        {
            rootFile = new FileModel { Id = _myDriveFolder.Id, IsFolder = _myDriveFolder.IsFolder, Path = _myDriveFolder.Path };
            pathSegments.Add(_myDriveFolder.Path);
        }

        // Puts the root marker first: ["docs", "a.txt"] becomes ["/", "docs", "a.txt"].
        if (pathSegments[0] != _myDriveFolder.Path)
        {
            pathSegments.Insert(0, _myDriveFolder.Path);
        }

        // Non-root: the parent path is the combined segments without the last one, so ["/",
        // "docs", "a.txt"] lists "/docs" and looks for "a.txt" in it.
        if (pathSegments.Count > 1)
        {
            //Move up path by one folder
            var parentFolderPath = Path.Combine(pathSegments.Take(pathSegments.Count - 1).ToArray());

            //Get all files in that folder
            var folderFiles = await GetFileListByFolderPath(token, parentFolderPath, null, null).ConfigureAwait(false);
            // An empty listing is reported as NotFound, whether the parent is missing or just
            // empty.
            if (folderFiles.FilesList.Count == 0)
            {
                throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound)).ConfigureAwait(false);
            }
                
            //Find file we're looking for in that list
            var theFile = folderFiles.FilesList.FirstOrDefault(f =>
                f.ServerFilename.Equals(pathSegments.Last(), StringComparison.InvariantCultureIgnoreCase));
            // The match is the first entry whose name equals the last segment, ignoring case.
            if (theFile == null)
            {
                throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound)).ConfigureAwait(false);
            }

            // pathSegments[0] is always "/" here, so model paths become "/" plus the server path.
            rootFile = theFile.ToFileModel(pathSegments[0]);//Path is not optional
        }

        // rootFile is still null only when the sole remaining segment was already "/" and the root
        // branch did not run; that case reports NotFound.
        if (rootFile == null)
        {
            throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound)).ConfigureAwait(false);
        }
        // GetFolder passes mustBeFolder true, so a file at a folder path reports NotFound rather
        // than an empty folder.
        if ((mustBeFolder || getContents) && !rootFile.IsFolder)
        {
            throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound)).ConfigureAwait(false);
        }

        // Get contents if explicitely requested
        var fileList = new List<FileModel>();

        if (getContents)
        {
            int? limit = null;
            int? offset = null;
            // Paging is 1-based: page 3 with pageSize 20 gives offset 40 and limit 20. If either
            // value is missing, both are omitted and the server's default listing is used.
            if (pageSize.HasValue && page.HasValue)
            {
                limit = pageSize;
                offset = pageSize * page - pageSize;
            }

            // Gives "/a" for ["/", "a"], which GetFileListByFolderPath reduces to "/" + "a".
            var pathRelativeToRootFolder = _myDriveFolder.Path + string.Join("/", pathSegments.Skip(1));
            // Joins the segments after the root marker: ["/", "docs", "sub"] gives "/docs/sub".
            var children = await GetFileListByFolderPath(token, pathRelativeToRootFolder, limit, offset).ConfigureAwait(false);
            foreach (var file in children.FilesList)
            {
                fileList.Add(file.ToFileModel(pathSegments[0]));
            }
                
            // Contents holds only the page that was fetched.
            rootFile.Contents = fileList;
        }
        return rootFile;
    }

    public async Task<Stream> GetFile(string path, string token)
    {
        // Missing paths throw NotFound from the lookup. Id is the fs_id string set by ToFileModel.
        var baiduFile = await GetFileInfo(path, token);

        var fileMetadata = await GetFileInfoById(token, baiduFile.Id);
        if (fileMetadata == null)
        {
            throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound))
               .ConfigureAwait(false);
        }

        // Only the first metadata entry is used. The token is appended with "&", so the dlink is
        // taken to already carry a query string.
        var downloadUrl = fileMetadata.List.First().Dlink.AbsoluteUri + "&access_token=" + token;
        return await DownloadFileAsStream(downloadUrl);
    }

    public async Task<FileModel> GetFileInfo(string path, string token)
    {
        return await GetFileModelForFileOrFolderByPath(path, false, false, token);
    }

    #region Private

    private async Task<BaiduFileMetadataResponse> GetFileInfoById(string token, string id)
    {
        // fsids is sent as a bracketed list, and dlink=1 asks for a download link in each entry.
        var requestUri = $@"/rest/2.0/xpan/multimedia?method=filemetas&dlink=1&fsids=[{id}]&access_token=" + token;

        return await SendRequest<BaiduFileMetadataResponse>(requestUri,  null, HttpMethod.Get).ConfigureAwait(false);
    }

    private async Task<BaiduListFilesResponse> GetFileListByFolderPath(string token, string fullParentPath, int? limit, int? offset)
    {
        // The root prefix is removed and one "/" is put back, so "/docs" stays "/docs" and "/"
        // stays "/". Paths without the leading "/" are rejected.
        if (fullParentPath.StartsWith(_myDriveFolder.Path))
        {
            fullParentPath = "/" + fullParentPath.Remove(0, _myDriveFolder.Path.Length);
        }
        else
        {
            throw new NotImplementedException();
        }
            
        // HttpUtility.UrlEncode escapes the slash, so "/docs" is sent as "%2fdocs"; spaces become
        // "+".
        fullParentPath = System.Web.HttpUtility.UrlEncode(fullParentPath);
        var requestUri = $@"/rest/2.0/xpan/file?method=list&dir={fullParentPath}&access_token=" + token;

        // start and limit are added only when both are given.
        if (limit.HasValue && offset.HasValue)
        {
            requestUri += $@"&start={offset}&limit={limit}";
        }

        return await SendRequest<BaiduListFilesResponse>(requestUri, null, HttpMethod.Get).ConfigureAwait(false);
    }

    /// <summary>
    /// Every call here passes a null authHeader, so no Authorization header is set, and the token
    /// rides in the URI instead.
    /// </summary>
    private async Task<T> SendRequest<T>(string requestUri, string authHeader, HttpMethod httpMethod, HttpContent httpContent = null) where T : class
    {
        try
        {
            var requestMessage = new HttpRequestMessage(httpMethod, requestUri);
            if (! string.IsNullOrWhiteSpace(authHeader))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", authHeader);
            }
            requestMessage.Content = httpContent;
            var result = await _httpClient.SendAsync(requestMessage).ConfigureAwait(false);

            if (result.IsSuccessStatusCode)
            {
                // A Stream-typed request returns the response body as a stream instead of
                // deserializing it; the download path relies on this.
                if (typeof (T).GetTypeInfo().IsAssignableFrom(typeof(Stream).GetTypeInfo()))
                {
                    return await result.Content.ReadAsStreamAsync().ConfigureAwait(false) as T;
                }
                var jsonString = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(jsonString);
            }

            // Redirects are followed by recursing with the Location target, the same method and
            // the same content.
            if ((int) result.StatusCode >= 300 && (int) result.StatusCode <= 399)
            {
                var newUri = result.Headers.Location.AbsoluteUri;
                return await SendRequest<T>(newUri, authHeader, httpMethod, httpContent);
            }

            // Any other non-success status becomes a FileServiceApiException that carries the
            // response.
            throw await FileServiceApiException.Create(result);
        }
        catch (WebException webException)
        {
            // A WebException keeps its HTTP status when it has a response; otherwise it is mapped
            // to 503.
            var webResponse = webException.Response as HttpWebResponse;
            var statusCode = webResponse?.StatusCode;
            throw await FileServiceApiException.Create(new HttpResponseMessage((HttpStatusCode)(statusCode.HasValue ? (int)statusCode.Value : 503)));
        }
        catch (TaskCanceledException)
        {
            // A cancelled or timed-out send is reported as 408.
            throw await FileServiceApiException.Create(
                new HttpResponseMessage(HttpStatusCode.RequestTimeout));
        }
        catch (Exception ex)
        {
            // FileServiceApiException raised inside the try block also lands here and is rethrown,
            // so callers still see its status.
            throw ex;
        }
    }

    private async Task<Stream> DownloadFileAsStream(string downloadUrl)
    {
        // A blank link is reported as NotFound before any request is made.
        if (string.IsNullOrWhiteSpace(downloadUrl))
        {
            throw await FileServiceApiException.Create(new HttpResponseMessage(HttpStatusCode.NotFound)).ConfigureAwait(false);
        }

        return await SendRequest<Stream>(downloadUrl, null, HttpMethod.Get).ConfigureAwait(false);
    }

    #endregion
}

/*
 * Maps the JSON returned by the Baidu file endpoints onto typed classes through Newtonsoft
 * property attributes, and turns one folder-listing entry into the app's FileModel. The listing
 * and metadata classes are read by the API client, which matches listing entries by file name and
 * uses the fs_id and download link from the metadata response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyranexWebAPI.Models;
using Newtonsoft.Json;


namespace BelneNor.Baidu;

internal static class BaiduExtensionMethods
{
    public static FileModel ToFileModel(this BaiduListFileMetadataResponse baiduListFileMetadataResponse, string rootFolderName)
    {
        // server_mtime is Unix seconds; FromUnixTimeSeconds yields a zero offset, and
        // DateTimeOffset.DateTime drops the offset, so ModifiedDate holds UTC clock values with an
        // unspecified Kind.
        var dto = DateTimeOffset.FromUnixTimeSeconds(baiduListFileMetadataResponse.ServerMtime);
        var dt = dto.DateTime;
        // The leading slash is trimmed because Path.Combine returns its second argument unchanged
        // when that argument is rooted; with root "/" and server path "/docs/a.txt" the result is
        // "/docs/a.txt". A folder is flagged only when isdir is exactly 1.
        var model = new FileModel
        {
            Id = baiduListFileMetadataResponse.FsId.ToString(),
            IsFolder = baiduListFileMetadataResponse.Isdir == 1,
            Path = Path.Combine(rootFolderName, baiduListFileMetadataResponse.Path.TrimStart('/')),
            Size = baiduListFileMetadataResponse.Size,
            ModifiedDate = dt,
        };
        return model;
    }
}
    
    

/// <summary>
/// One entry of a filemetas response; GetFile uses the Dlink of the first entry as the download
/// address.
/// </summary>
internal class BaiduFileMetadata
{
    [JsonProperty("category")]
    public long Category { get; set; }

    [JsonProperty("dlink")]
    public Uri Dlink { get; set; }

    [JsonProperty("filename")]
    public string Filename { get; set; }

    [JsonProperty("fs_id")]
    public long FsId { get; set; }

    [JsonProperty("isdir")]
    public long Isdir { get; set; }

    [JsonProperty("md5")]
    public string Md5 { get; set; }

    [JsonProperty("oper_id")]
    public long OperId { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("server_ctime")]
    public long ServerCtime { get; set; }

    [JsonProperty("server_mtime")]
    public long ServerMtime { get; set; }

    [JsonProperty("size")]
    public long Size { get; set; }
}



/// <summary>
/// Wrapper for the filemetas call; List holds one entry per fs_id requested.
/// </summary>
internal class BaiduFileMetadataResponse
{
    [JsonProperty("errmsg")]
    public string Errmsg { get; set; }

    [JsonProperty("errno")]
    public long Errno { get; set; }

    [JsonProperty("list")]
    public List<BaiduFileMetadata> List { get; set; }

    [JsonProperty("names")]
    public object Names { get; set; }

    [JsonProperty("request_id")]
    public string RequestId { get; set; }
}
    
    

/// <summary>
/// One entry of a method=list folder listing; ServerFilename is the bare name that path lookups
/// compare against, and Path is the full server path.
/// </summary>
internal class BaiduListFileMetadataResponse
{
    [JsonProperty("category")]
    public long Category { get; set; }

    [JsonProperty("unlist")]
    public long Unlist { get; set; }

    [JsonProperty("fs_id")]
    public long FsId { get; set; }

    [JsonProperty("oper_id")]
    public long OperId { get; set; }

    [JsonProperty("server_ctime")]
    public long ServerCtime { get; set; }

    [JsonProperty("isdir")]
    public long Isdir { get; set; }

    [JsonProperty("local_mtime")]
    public long LocalMtime { get; set; }

    [JsonProperty("size")]
    public long Size { get; set; }

    [JsonProperty("server_filename")]
    public string ServerFilename { get; set; }

    [JsonProperty("share")]
    public long Share { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("local_ctime")]
    public long LocalCtime { get; set; }

    [JsonProperty("server_mtime")]
    public long ServerMtime { get; set; }

    /// <summary>
    /// A JSON null for md5 is skipped during deserialization, so the property keeps its default.
    /// </summary>
    [JsonProperty("md5", NullValueHandling = NullValueHandling.Ignore)]
    public string Md5 { get; set; }
}
    
    

/// <summary>
/// Folder listing response; the JSON "list" array lands in FilesList.
/// </summary>
internal class BaiduListFilesResponse
{
    [JsonProperty("errno")]
    public long Errno { get; set; }

    [JsonProperty("guid_info")]
    public string GuidInfo { get; set; }

    [JsonProperty("list")]
    public List<BaiduListFileMetadataResponse> FilesList { get; set; }

    [JsonProperty("request_id")]
    public double RequestId { get; set; }

    [JsonProperty("guid")]
    public long Guid { get; set; }
}

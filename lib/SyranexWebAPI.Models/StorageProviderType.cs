namespace SyranexWebAPI.Models;

/// <summary>
/// Where a file service keeps its files. The app stores the numeric value with its cloud tokens.
/// </summary>
public enum StorageProviderType
{
    Local,
    CloudFile,
    Dropbox,
    Google,
    OneDrive,
    Box,
    BaiduCloud,
    FlukeLinkWareLive
}

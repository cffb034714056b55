namespace SyranexWebAPI.Models;

/// <summary>
/// A file or folder as a file service reports it. A folder fetched with its contents lists its
/// children in <see cref="Contents"/>.
/// </summary>
public class FileModel
{
    public string Id { get; set; }

    /// <summary>
    /// Full path of the file or folder within its storage.
    /// </summary>
    public string Path { get; set; }

    public bool IsFolder { get; set; }

    /// <summary>
    /// Size in bytes; folders report 0.
    /// </summary>
    public long Size { get; set; }

    public DateTime? ModifiedDate { get; set; }

    /// <summary>
    /// Children of a folder, when they were asked for; otherwise null.
    /// </summary>
    public IList<FileModel> Contents { get; set; }

    /// <summary>
    /// Set by the app when the file came from a cloud provider.
    /// </summary>
    public bool IsCloudFile { get; set; }

    /// <summary>
    /// Extension of the file with its dot (".csv"); empty for folders and for files without one.
    /// </summary>
    public string FileExtension => IsFolder ? string.Empty : System.IO.Path.GetExtension(Path) ?? string.Empty;
}

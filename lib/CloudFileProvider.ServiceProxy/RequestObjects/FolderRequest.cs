namespace CloudFileProvider.ServiceProxy.RequestObjects;

/// <summary>
/// Asks for a folder, and with <see cref="GetContents"/> for its children, optionally one page at a
/// time (<see cref="Page"/> counts from 1).
/// </summary>
public class FolderRequest : PathRequest
{
    public bool? GetContents { get; set; }

    public int? Page { get; set; }

    public int? PageSize { get; set; }
}

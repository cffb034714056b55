namespace CloudFileProvider.ServiceProxy.RequestObjects;

/// <summary>
/// Names the file or folder a file service call is about.
/// </summary>
public class PathRequest
{
    public string Path { get; set; }
}

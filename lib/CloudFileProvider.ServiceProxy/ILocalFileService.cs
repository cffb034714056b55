namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// The device's own files, addressed by their full paths.
/// </summary>
public interface ILocalFileService : IFileService
{
    bool FileExistsNonAsync(string filePath);

    /// <summary>
    /// Deletes the file; false when there was none.
    /// </summary>
    bool DeleteFile(string filePath);

    /// <summary>
    /// Writes the stream to the file, creating its folder and replacing an existing file.
    /// </summary>
    Task SaveFileAsync(string filePath, Stream fileStream);

    void SaveFile(string filePath, Stream fileStream);

    void CreateDirectory(string directoryPath);

    void CopyFile(string sourceFileName, string destFileName, bool overwrite = false);

    /// <summary>
    /// Places a path relative to the user's files folder under that folder.
    /// </summary>
    string GetPathRelativeToUserFilesDirectory(string relativePath);

    /// <summary>
    /// Gives a path under the user's files folder relative to that folder.
    /// </summary>
    string GetRelativePathFromUserFilesDirectory(string fullPath);
}

/*
 * Implements the local-disk storage provider on top of System.IO, using the same request and
 * FileModel types as the cloud services. The root and default folders come from the AppSettings
 * paths, so ConfigureAppPaths must have run first. Saving creates any missing folders and replaces
 * an existing file, and folder listing can return sorted and paged children. Two helpers convert
 * between paths relative to the user files folder and absolute paths. The provider type and folder
 * properties can only be read, since their setters throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CymeNia.Logging;

namespace BelneNor.Droid.PlatformDependencies
{
    public class LocalFileService : FileServiceBase, ILocalFileService
    {
        public StorageProviderType StorageProvider
        {
            get
            {
                return StorageProviderType.Local;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IEnumerable<string> RootFolderPath
        {
            get
            {
                // The breadcrumb segments are built from AppSettings on each read, so they follow
                // any later change to the path.
                return GetBreadcrumbPath(AppSettings.ExternalStorageRootPath);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IEnumerable<string> DefaultFolderPath
        {
            get
            {
                return GetBreadcrumbPath(AppSettings.ApplicationUserFilesDirectoryPath);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool FileExistsNonAsync(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// The check runs synchronously, and the returned task is already complete.
        /// </summary>
        public Task<bool> FileExists(PathRequest request)
        {
            return Task.FromResult(File.Exists(request.Path));
        }

        public bool DeleteFile(string filePath)
        {
            // Returns false instead of throwing when the file is missing, so callers can tell
            // whether anything was deleted.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                return true;
            }

            return false;
        }

        public async Task SaveFileAsync(string filePath, Stream fileStream)
        {
            string folder = Path.GetDirectoryName(filePath);

            // A bare file name such as "a.lbl" has an empty directory part, and in that case
            // nothing is written and no error is raised.
            if (string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (File.Exists(filePath))
            {
                // Deleting first lets FileMode.CreateNew succeed, because CreateNew would
                // otherwise throw for an existing file.
                File.Delete(filePath);
            }

            using (FileStream fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
            {
                fs.SetLength(0);
                // Copies from the source stream's current position, so a caller that has already
                // read from it must rewind it first.
                await fileStream.CopyToAsync(fs).ConfigureAwait(continueOnCapturedContext: false);
                await fileStream.FlushAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public void SaveFile(string filePath, Stream fileStream)
        {
            string folder = Path.GetDirectoryName(filePath);

            if (string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Same steps as SaveFileAsync, done synchronously.
            using (FileStream fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
            {
                fs.SetLength(0);
                fileStream.CopyTo(fs);
                fs.Flush();
            }
        }

        public Task<Stream> OpenFile(PathRequest request)
        {
            // The caller owns the returned stream and must dispose it; a missing file throws from
            // this call rather than through the task.
            Stream fileStream = new FileStream(request.Path, FileMode.Open, FileAccess.Read);

            return Task.FromResult(fileStream);
        }

        public Task<FileModel> GetFileInfo(PathRequest request)
        {
            throw new NotImplementedException();
        }

        public Task<bool> FolderExists(PathRequest request)
        {
            if(request?.Path == null)
            {
                // Throws for a null request as well as for a request whose Path is null.
                throw new ArgumentNullException(nameof(request), "Path request cannot be null.");
            }

            return Task.FromResult(Directory.Exists(request.Path));
        }

        public void CreateDirectory(string directoryPath)
        {
            Directory.CreateDirectory(directoryPath);
        }

        public Task<FileModel> GetFolder(FolderRequest request)
        {
            var directoryInfo = new DirectoryInfo(request.Path);
            bool isFolder = (directoryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
            IList<FileModel> contents = null;

            if (isFolder)
            {
                // Only return the contents if specifically requested.
                // If the request specified we do -not- want to get the contents, or did not indicate
                // one way or another, we default to -not- getting them.
                if (request.GetContents.HasValue)
                {
                    if (request.GetContents.Value == true)
                    {
                        contents = new List<FileModel>();
                        foreach (var info in directoryInfo.EnumerateFileSystemInfos())
                        {
                            bool isSubFolder = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                            long fileLength = 0;

                            if (!isSubFolder)
                            {
                                var fileInfo = info as FileInfo;

                                if (fileInfo != null)
                                {
                                    // Subfolders keep size 0; only files report their length.
                                    fileLength = (long)fileInfo.Length;
                                }
                            }

                            var fileModel = new FileModel
                            {
                                Contents = null,
                                IsFolder = isSubFolder,
                                ModifiedDate = info.LastWriteTime,
                                Path = info.FullName,
                                Size = fileLength
                            };

                            contents.Add(fileModel);
                        }
                    }
                }
            }

            // If we asked for the contents and they -were- returned, we should
            // make sure the contents are sorted by Folders first, Files after
            // followed by the path in alphabetical order.
            if (contents != null)
            {
                // OrderBy on !IsFolder puts false first, so folders come before files, and each
                // group is then ordered by full path.
                contents = contents.OrderBy(f => !f.IsFolder)
                                   .ThenBy(f => f.Path).ToList();

                // The Page and PageSize can be specified for both files
                // and folders.  If you are paging, you are responsible for
                // maintaining the pageIndex (Page property).
                if (request.Page.HasValue && request.PageSize.HasValue)
                {
                    // Page is one-based: Page 3 with PageSize 10 skips 20 and takes up to 10. A
                    // skip at or past the end gives an empty page, and Page 0 makes a negative
                    // skip that Skip treats as zero.
                    int skip = (request.Page - 1).Value * request.PageSize.Value;

                    // Hard bounds checking to prevent exceptions from occurring mistakenly.
                    contents = skip < contents.Count ? contents.Skip(skip).Take(request.PageSize.Value).ToList() : new List<FileModel>();
                }
            }

            // The folder's own entry carries no Size, and Contents stays null unless children were
            // requested.
            return Task.FromResult(new FileModel
            {
                Contents = contents,
                Path = directoryInfo.FullName,
                IsFolder = isFolder,
                ModifiedDate = directoryInfo.LastWriteTime
            });
        }

        public void CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            // Only identical path strings are skipped; otherwise File.Copy throws if the
            // destination exists and overwrite is false.
            if (sourceFileName != destFileName)
                File.Copy(sourceFileName, destFileName, overwrite);
        }

        public string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public string GetPathRelativeToUserFilesDirectory(string relativePath)
        {
            // Returns an absolute path: "labels/a.lbl" becomes <user files>/labels/a.lbl, while a
            // path that already starts with that folder is returned as is.
            if (!relativePath.StartsWith(AppSettings.ApplicationUserFilesDirectoryPath))
            {
                return Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, relativePath);
            }

            return relativePath;
        }

        public string GetRelativePathFromUserFilesDirectory(string fullPath)
        {
            var root = AppSettings.ApplicationUserFilesDirectoryPath;
            // Removes every occurrence of the folder plus "/", so <user files>/labels/a.lbl gives
            // labels/a.lbl, and a path outside the folder comes back unchanged.
            return fullPath.Replace(root + "/", string.Empty);
        }
    }
}

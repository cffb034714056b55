/*
 * Copies files from the product folder in the shared external storage root into the app's user
 * files folder, recursing into subfolders. Files already present at the destination are left
 * alone, so repeated runs copy only what is missing, and the source is never deleted. The
 * destination comes from AppSettings, so the copy relies on ConfigureAppPaths having run.
 */
using Microsoft.Maui.Storage;
using CymeNia.Logging;
using System;
using BelneNor.PlatformDependencies;

namespace BelneNor.Droid.PlatformDependencies
{
    public class ScopedStorageUtil : IScopedStorageService
    {
        private readonly string _productNameUnLocalized;

        public ScopedStorageUtil(string productNameUnLocalized)
        {
            _productNameUnLocalized = productNameUnLocalized;
        }

        public void CopyFiles()
        {
            try
            {
                string oldFolderPath = System.IO.Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, _productNameUnLocalized);
                DirectoryCopy(oldFolderPath, AppSettings.ApplicationUserFilesDirectoryPath);
            }
            catch (UnauthorizedAccessException) { } //Ignore. User denied access or permission. Nothing to copy files.
            catch (Exception ex)
            {
                // Access denial is ignored silently above, and any other failure is logged and
                // swallowed, so callers never see an exception.
                ProxyLogger.Instance.Error(GetType(), ex, "An error occurred while copying files for scoped storage.");
            }
        }

        private void DirectoryCopy(string sourceDirName, string destDirName)
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            //Nothing to copy.
            //No product folder in external storage or files were copied before
            {
                ProxyLogger.Instance.Info(GetType(), $"Source directory does not exist or could not be found: {sourceDirName}.");
                // A missing source logs and returns before any destination folder is made.
                return;
            }

            System.IO.DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
            }

            // Get the file contents of the directory to copy.
            System.IO.FileInfo[] files = dir.GetFiles();

            foreach (System.IO.FileInfo file in files)
            {
                string temppath = System.IO.Path.Combine(destDirName, file.Name);
                // Existing destination files are kept, even when the source copy differs.
                if (!System.IO.File.Exists(temppath))
                {
                    file.CopyTo(temppath, true);
                }
            }

            foreach (System.IO.DirectoryInfo subdir in dirs)
            {
                string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
                // Each subfolder is copied into a folder of the same name under the destination,
                // which is created even if it ends up empty.
                DirectoryCopy(subdir.FullName, temppath);
            }
        }
    }
}

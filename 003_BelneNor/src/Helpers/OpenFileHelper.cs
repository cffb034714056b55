/*
 * Opens a label design file from a file service into the shared LabelDesignFile instance and
 * decides which file name the design records. OpenFile validates its input, resets the instance
 * and gets a stream and local path from GetFileStreamFromPath. It then loads the stream and picks
 * the name. A missing file returns (null, null). Any exception resets the instance and is
 * rethrown.
 */
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using CymeNia.Logging;

namespace BelneNor.Helpers;

public class OpenFileHelper
{
    public static async Task<(LabelDesignFile, string)> OpenFile(IFileService fileService, string filePath, bool loadPatchPanelWiremarkerDesignFile = false)
    {
        // Declared outside the try so the finally block can close it on every path.
        Stream fileStream = null;
        (LabelDesignFile, string) result = (null, null);
        try
        {
            if (fileService is null)
            {
                throw new ArgumentNullException(nameof(fileService));
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // The singleton is reset before loading so nothing from the previously open design
            // remains; the same instance is returned as the first item.
            LabelDesignFile.Instance.Reset();
            result.Item1 = LabelDesignFile.Instance;

            (fileStream, string localFilePath) = await GetFileStreamFromPath(fileService, filePath);
            result.Item2 = localFilePath;
            if (fileStream is null)
            {
                ProxyLogger.Instance.Warn(typeof(OpenFileHelper), $"Path: {filePath}. Storage Provider: {fileService.StorageProvider}");
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error Loading File");
                });
                // GetFileStreamFromPath has already shown the error popup; this path adds a
                // warning log and an analytics event.
                return (null, null);
            }

            // The stream is closed in finally once this method returns, so Open must finish
            // reading it here.
            result.Item1.Open(fileStream, loadPatchPanelWiremarkerDesignFile);

            // If we loaded a file local to the application, just set the name of the label.
            if (Path.GetDirectoryName(result.Item2) == AppSettings.ApplicationUserFilesDirectoryPath)
            {
                // Files in the user files directory, such as a cloud file copied there, are
                // recorded by bare file name.
                result.Item1.FileName = Path.GetFileName(result.Item2);
            }
            // If we are on iOS, we need to store the relative path from the users file directory instead of storing the full path. This is because iOS apps don't have guarantees the path will be the same between app launches.
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                ILocalFileService localFileService = Common.GetInstance<ILocalFileService>();
                result.Item1.FileName = localFileService.GetRelativePathFromUserFilesDirectory(result.Item2);
            }
            else
            {
                result.Item1.FileName = result.Item2;
            }
        }
        catch (Exception e)
        {
            ProxyLogger.Instance.Error(typeof(OpenFileHelper), e, "Exception occurred while attempting to open a file.");
            // Reset again so a half-loaded design is not left in the shared instance.
            LabelDesignFile.Instance.Reset();
            result.Item1 = null;
            throw;
        }
        finally
        {
            fileStream?.Close();
            fileStream?.Dispose();
        }

        return result;
    }

    private static async Task<(Stream, string)> GetFileStreamFromPath(IFileService fileService, string filePath)
    {
        string localFilePath = null;
        if (await fileService.FileExists((new PathRequest() { Path = filePath }))
            .ConfigureAwait(false))
        {
            var fileStream = await fileService.OpenFile(new PathRequest()
            {
                Path = filePath
            }).ConfigureAwait(false);

            // For cloud sources, the file is saved under the same name in the user files
            // directory. That copy's path is returned, so OpenFile takes its bare-name branch.
            if ((fileService is CloudFileProvider.ServiceProxy.ICloudFileService || fileService is BelneNor.Services.CloudFilePickerService))
            {
                string fileName = Path.GetFileName(filePath);
                localFilePath = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, fileName);
                ILocalFileService localFileService = Common.GetInstance<ILocalFileService>();
                await localFileService.SaveFileAsync(localFilePath, fileStream);
                // Saving reads the stream to its end; rewinding lets Open read it from the start.
                fileStream.Seek(0, SeekOrigin.Begin);
            }
            else if (fileService is ILocalFileService)
            {
                // Local files keep the given path. For any other service the local path stays
                // null.
                localFilePath = filePath;
            }

            return (fileStream, localFilePath);
        }
        else
        {
            ProxyLogger.Instance.Warn(typeof(OpenFileHelper), $"Path: {filePath}. Storage Provider: {fileService.StorageProvider}");
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "MainPage_ErrorLoadingFile".Localize());
            return (null, null);
        }
    }
}

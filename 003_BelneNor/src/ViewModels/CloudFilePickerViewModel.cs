/*
 * Lets the user pick a file from device storage, filtered by a file type family, and hands the
 * chosen file to a caller-supplied async callback. The picker filter comes from per-platform type
 * lists, MIME types on Android and type identifiers elsewhere. Because that filter can be loose or
 * missing, the file's extension is checked against the allowed extensions after picking. On a
 * mismatch the user sees an error popup and the picker opens again.
 */
using System.IO;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using Microsoft.Maui.Storage;
using SyranexWebAPI.Models;
using Microsoft.Maui.Devices;
using CymeNia.Logging;

namespace BelneNor.ViewModels;

public class CloudFilePickerViewModel
{
	public async Task PickFile(FileTypeFamilies fileTypeToOpen, Func<FileModel, Task> fileSelectedAction)
	{
		var file = await FilePicker.Default.PickAsync(new PickOptions
        {
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                {
                    DevicePlatform.iOS,
                    GetMimeTypeBasedOnFileType(fileTypeToOpen) 
                },
                { 
                    DevicePlatform.Android,
                    GetMimeTypeBasedOnFileType(fileTypeToOpen)
                },
            })
        });
		
		// PickAsync returns null when the user cancels, and in that case nothing happens and the
		// callback is not called.
		if (file != null)
		{
			// Normalizes the extension to match the allowed list, so "Report.CSV" becomes "csv".
			var fileExtension = Path.GetExtension(file.FileName).TrimStart('.').ToLowerInvariant();
			var allowedFileExtensions = FileExtensionsBasedOnType(fileTypeToOpen).ToArray();
			if (allowedFileExtensions.Contains(fileExtension))
			{
				// The opened read stream is passed to the callback inside the model and is not
				// disposed here.
				FileModel fileModel = new CloudFileModel
				{
					Path = file.FullPath,
					IsCloudFile = true,
					Stream = await file.OpenReadAsync()
				};
				await fileSelectedAction(fileModel);
			}
			else
			{
				ProxyLogger.Instance.Info(GetType(), "User chose a file from the picker with the wrong file extension.");
				await Common.CustomNavigation.OpenPopupMessage(
					"Error".Localize(),
					string.Format("FilePicker_InvalidFileTypeSelected".Localize(), string.Join(", ", allowedFileExtensions)),
					"OK".Localize());
				// Reopens the picker after the error popup, so the user keeps being asked until a
				// matching file is chosen or the picker is cancelled.
				await PickFile(fileTypeToOpen, fileSelectedAction);
			}
		}
	}

	/// <summary>
	/// A null entry gives that platform no type list, and Font returns null on every platform.
	/// </summary>
	private string[]? GetMimeTypeBasedOnFileType(FileTypeFamilies fileTypeToOpen)
	{
		switch (fileTypeToOpen)
		{
            case FileTypeFamilies.Csv:
				return DeviceInfo.Platform == DevicePlatform.Android
					? null
					: new[] { "public.comma-separated-values-text", "public.plain-text", "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" };
			case FileTypeFamilies.Font:
				return null;
			case FileTypeFamilies.Image:
				return DeviceInfo.Platform == DevicePlatform.Android
					? null
					: new[] { "public.image" };
			case FileTypeFamilies.Part:
				return DeviceInfo.Platform == DevicePlatform.Android
					? new[] { "application/xml", "text/xml" }
					: new[] { "public.xml" };
            case FileTypeFamilies.LabelOrTemplate:
            case FileTypeFamilies.Template:
            default:
                return DeviceInfo.Platform == DevicePlatform.Android
                    ? null
                    : new[] { "public.data" };
        }
	}

	private static IEnumerable<string> FileExtensionsBasedOnType(FileTypeFamilies fileType)
	{
		var allowedFileTypes = FileTypeHelper.FileTypeFamilyToFileExtensions(fileType).ToList();
		
		// Since .pms files now house label information and template information,
		// we should include "template" files as well for label picking operations.

		if (fileType == FileTypeFamilies.LabelOrTemplate)
		{
			// A LabelOrTemplate pick also accepts the Template family's extensions.
			allowedFileTypes.AddRange(FileTypeHelper.FileTypeFamilyToFileExtensions(FileTypeFamilies.Template));
		}
		
        // Dots are trimmed and duplicates dropped so the list matches the dotless extension built
        // in PickFile and reads cleanly in the error message.
        return allowedFileTypes.Select(e => e.Trim('.')).Distinct();
	}
}

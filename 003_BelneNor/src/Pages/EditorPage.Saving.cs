/*
 * Saves the label design open in the editor and reloads a label onto the editor surface. Save
 * passes the current FileName to _saveFileHelper. On success it clears the unsaved-changes flag
 * and raises a change for FileName. SaveInternal writes the design to a given path. It renders a
 * thumbnail on the main thread, strips the terminal block app id, serializes to memory, hands the
 * stream to ILocalFileService, then records the path. ReloadLabelAndZoomToFit resizes the selected
 * label, pushes the design to the editor, refreshes the footer, and schedules a delayed zoom to
 * fit.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using LocalizationResourceManager.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.UDF;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printing;
using ProxyLogger = CymeNia.Logging.ProxyLogger;
using Path = System.IO.Path;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// Returns true only after the file service has received the stream and FileName is updated.
    /// Every failure is logged, may show a popup, and returns false instead of throwing.
    /// </summary>
    private async Task<bool> SaveInternal(string absoluteFilePath)
    {
        try
        {
            var swapHeightWidth = false;
            try
            {
                // Portrait output swaps the thumbnail's height and width; a null PartInfo leaves
                // swapHeightWidth false.
                swapHeightWidth = LabelDesignFile.Instance.PartInfo?.OutputOrientation == LabelOutputOrientation.Portrait;
                // The 152x152 thumbnail is built from the editor surface, so this runs on the main
                // thread.
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(()
                    => LabelDesignFile.Instance.UdfDesign.ThumbnailView =
                        new MemoryStream(
                            EditorControlInstance.EditorSurfaceInstance.MakeThumbnail(152, 152, swapHeightWidth, false)));
            }
            catch (Exception ex)
            {
                // A thumbnail failure does not stop the save; the design gets a zero-length stream
                // in place of the image.
                ProxyLogger.Instance.Error(GetType(), ex, "Error saving thumbnail to the design.");
                LabelDesignFile.Instance.UdfDesign.ThumbnailView?.Dispose();
                LabelDesignFile.Instance.UdfDesign.ThumbnailView = new MemoryStream(0);
            }

            // The terminal block app id is removed before serialization, so it is not written into
            // the saved file.
            if (LabelDesignFile.Instance.IsBwsTerminalBlockApp)
                LabelDesignFile.Instance.RemoveTerminalBlockAppId();

            using (var stream = new MemoryStream())
            {
                LabelDesignFile.Instance.Save(stream, CurrentAppType);
                // The position is rewound after writing; otherwise the file service would read
                // from the end and get nothing.
                stream.Position = 0;
                await Common.GetInstance<ILocalFileService>().SaveFileAsync(absoluteFilePath, stream);
            }

            // This is set only after the write succeeds, so a failed save keeps the previous file
            // name.
            LabelDesignFile.Instance.FileName = absoluteFilePath;
            return true;
        }
        catch (UnauthorizedAccessException uaEx)
        {
            ProxyLogger.Instance.Error(GetType(), uaEx,
                "An exception occurred while attempting to to save the label.");
            // The permissions popup appears at most once per page instance. Later permission
            // failures are only logged.
            if (_insufficientPermissionsMessageShown) return false;

            ProxyLogger.Instance.Error(GetType(), uaEx,
                "Save error occurred due to insufficient permissions.");
            await Common.CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                StringExtensions.Localize("EditorPage_FileSaveError_InsufficientPermissions"));
            _insufficientPermissionsMessageShown = true;
            return false;
        }
        catch (Exception ex)
        {
            // This inner try stops a failure in logging, popups or analytics from escaping; such
            // an exception is swallowed and the method returns false.
            try
            {
                ProxyLogger.Instance.Error(GetType(), ex,
                    "An exception occurred while attempting to to save the label.");
                // Invalid file-name characters in the current FileName get their own popup. Any
                // other error gets the generic popup plus an analytics event.
                if (LabelDesignFile.Instance.FileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                {
                    ProxyLogger.Instance.Error(GetType(), ex,
                        "Save error occurred due to invalid characters.");
                    await Common.CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                        StringExtensions.Localize("EditorPage_FileSaveError_InvalidChars"));
                }
                else
                {
                    ProxyLogger.Instance.Error(GetType(), ex,
                        "Save error occurred due to an unknown error.");
                    await Common.CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                        StringExtensions.Localize("EditorPage_FileSavedError_UnknownError"));

                    AnalyticsHelper.TryLogAnalytics(() =>
                        Common.Analytics?.LogEvent("Error", "Error saving file", null));
                }
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// The flag is passed straight to the helper. On failure, _fileSaveNeeded and the FileName
    /// binding are left untouched.
    /// </summary>
    private async Task<bool> Save(bool promptForFilenameIfIsDefaultNewFilename = false)
    {
        var filename = LabelDesignFile.Instance.FileName;
        var success = await _saveFileHelper.SaveFile(filename, promptForFilenameIfIsDefaultNewFilename);
        if (success)
        {
            _fileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));
        }
        return success;
    }
    
    private async Task ReloadLabelAndZoomToFit(CymeNia.LabelPartsDB.LabelPartInfo part, CymeNia.UDF.Design design, int labelNumber)
    {
        // Part dimensions are divided by 10000 to get inches before conversion to screen dots; for
        // example, a printable width of 20000 becomes 2.0 inches.
        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.UpdateLabelSize((part.LabelPagePrintableWidth / 10000d).InchesToScreenDots(true),
            (part.LabelPagePrintableLength / 10000d).InchesToScreenDots(true));
        EditorControlInstance.UpdateLabel(design, part);
        
        // MobileConstants.CurrentLabelZoom (Set on OnDesignChanged -> SetCurrentZoomableArea(null) needs current label to be resized before calling.
        // So, resize it now so that code can work on resized label. This will reduce canvas flickering at startup.
        EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;
        await OnDesignChanged(labelNumber);
        RibbonFooter?.Refresh();
        // The prefix increment passes labelNumber + 1, so 0 becomes 1; the incremented local is
        // not used afterward.
        RibbonFooter?.SelectLabel(++ labelNumber);
        // Added delay for the label to load and update preview properly.
        Task.Delay(500).ContinueWith((t) => MainThread.BeginInvokeOnMainThread(() =>
        {
            OnZoomToFit();
        })).SafeFireAndForget();
    }
}

/*
 * Handles the editor page's print, rename and save-as commands. Printing first tries to connect
 * when printing isn't possible, then blocks overlapping prints using both a page flag and a shared
 * flag. It then shows a spinner, closes popups, and either prints directly (read-only) or goes
 * through label validation. Rename and save-as follow one sequence: skip read-only or template
 * files, deselect, zoom to fit, close popups, call the save helper, then on success clear the
 * pending-save flag before an optional confirmation popup.
 */
#nullable enable

using System;
using System.IO;
using System.Threading.Tasks;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using CymeNia.Logging;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    private async Task OnPrintImplementation(string? storeOnPrinterFilename, int? labelNumber)
    {
        _printerStatusView.UpdateAvailableCutOptions();
        if (!CanPrint)
        {
            bool connected = await PrinterConnectionHelper.ConnectToPrinter(null, false, false, true, false, false);
            OnPropertyChanged("CanPrint");
            OnPropertyChanged("ShowPrintEnabled");
            OnPropertyChanged("ShowPrintDisabled");
            // Stop if the connection failed. Also stop if printing is still impossible and there
            // is no printer-side filename to store to; a storage request may go on even without
            // CanPrint.
            if (!connected || (!CanPrint && storeOnPrinterFilename == null))
            {
                return;
            }
        }

        // This re-entry check runs after the connection attempt, so a second request can still
        // trigger a connection before being dropped here.
        if (_isPrinting || Common.IsPrinting)
        {
            return;
        }

        try
        {
            try
            {
                _isPrinting = true;
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                await Task.Delay(100);
                if (_printerStatusView.IsVisible)
                {
                    CollapsePrinterStatusView();
                }
                await ClosePopups(false);
                if (IsReadOnly)
                {
                    await DoPrint(storeOnPrinterFilename, labelNumber);
                }
                else
                {
                    // DoPrint is passed as a callback to the validation check rather than awaited
                    // here, and the selection then moves to a label with an error.
                    CheckLabelsForValidationErrors(-1, true, () => DoPrint(storeOnPrinterFilename, labelNumber));
                    await SelectNextLabelWithError();
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so callers always see the task complete
                // normally.
                ProxyLogger.Instance.Error(GetType(), exception, "Error printing.");
            }
        }
        finally
        {
            // This runs even when printing throws, so a failed print never leaves the page stuck
            // in its printing state.
            _isPrinting = false;
        }
    }

    private async Task OnRenameFile()
    {
        if (IsReadOnly || LabelDesignFile.Instance.IsTemplate)
        {
            return;
        }

        EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
        OnZoomToFit();
        await ClosePopups(false);
        // In ELMLite mode the extension is dropped, so a name like Sign.xyz is passed as Sign;
        // otherwise the full name is used.
        string text = IsELMLite ? Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName) : LabelDesignFile.Instance.FileName;
        if (!await _saveFileHelper.RenameFile(text))
        {
            return;
        }

        // Reached only on success; a cancelled or failed rename returns above and leaves the
        // pending-save flag as it was.
        _fileSaveNeeded = false;
        OnPropertyChanged("FileName");
        Common.Analytics?.LogEvent("Files", "File Renamed", "Renamed_Editor", null);
        if (AppSettings.ShowSaveConfirmationPopup)
        {
            await SaveFileHelper.ShowSaveFileConfirmationPopup("RenameFile_YourFileHasBeenRenamedTitle".Localize(), "RenameFile_YourFileHasBeenRenamedMessage".Localize());
        }
    }

    private async Task OnSaveFileAs()
    {
        if (IsReadOnly || LabelDesignFile.Instance.IsTemplate)
        {
            return;
        }

        EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
        OnZoomToFit();
        await ClosePopups(false);
        string text = IsELMLite ? Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName) : LabelDesignFile.Instance.FileName;
        if (!await _saveFileHelper.SaveFileAs(text))
        {
            return;
        }

        _fileSaveNeeded = false;
        OnPropertyChanged("FileName");
        // The ELMLite check below only chooses which confirmation message key to show.
        if (!AppSettings.ShowSaveConfirmationPopup)
        {
            return;
        }

        if (IsELMLite)
        {
            await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(), "ELMLite_SaveFile_YourChangesHaveBeenSavedMessage".Localize());
        }
        else
        {
            await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(), "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
        }
    }
}

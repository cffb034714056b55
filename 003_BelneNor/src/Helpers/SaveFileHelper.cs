/*
 * Coordinates saving, save-as and renaming of the current label design file, plus the popups that
 * ask the user for a filename or a save choice. Each public instance method first tries to take a
 * single-slot semaphore without waiting, so a second request while one is running returns false or
 * null instead of queuing. Filename prompts go through the static PromptForUniqueFilename, which
 * opens a popup and awaits a TaskCompletionSource that the popup's commands complete. The two
 * choice popups work the same way, using per-instance sources. The actual write is delegated to
 * the function passed to the constructor, after which recent files and analytics are updated.
 */
using System.Collections.ObjectModel;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.PlatformDependencies.Analytics;
using BelneNor.Resources.Styles;
using BelneNor.ViewModels;
using CymeNia.Common;
using CymeNia.Logging;
using static CymeNia.Logging.ProxyLogger;

namespace BelneNor.Helpers;

public class SaveFileHelper
{
    #region Fields

    /// <summary>
    /// Static, so every instance and every filename prompt share one source. Each
    /// PromptForUniqueFilename call replaces it, and the OK and Cancel commands read the field only
    /// when tapped.
    /// </summary>
    private static TaskCompletionSource<string> _showSaveLabelViewTaskCompletionSource;
    /// <summary>
    /// Replaced on each first-time preference prompt. It is completed with the chosen setting by
    /// StoreSaveFileExitPreference, or with null by the popup's callback.
    /// </summary>
    private TaskCompletionSource<SaveSettingEnum?> _saveSettingTaskCompletionSource;
    /// <summary>
    /// Replaced on each AskToSaveFile call. It is completed by OnAskToSaveFileResult, or with null
    /// by the popup's callback.
    /// </summary>
    private TaskCompletionSource<AskToSaveFileResult?> _askToSaveFileCompletionSource;

    /// <summary>
    /// Performs the actual write for save, save-as and rename. It receives the target filename and
    /// reports success, and that result gates both the recent-files update and the clearing of the
    /// default name.
    /// </summary>
    private readonly Func<string, Task<bool>> _saveInternalFunc;
    /// <summary>
    /// A non-empty value enables the extra filename prompt in SaveFile. It is set to null after a
    /// successful prompted save, save-as or rename.
    /// </summary>
    private string _defaultNewFilename;
    private static IAnalytics _analytics;

    /// <summary>
    /// Has a count of one and is taken with a zero timeout in every public instance method, so
    /// overlapping calls fail fast instead of waiting. The lock stays held while a popup awaits the
    /// user.
    /// </summary>
    private readonly SemaphoreSlim _threadSafetyLock = new SemaphoreSlim(1, 1);
    private readonly ILocalFileService _localFileService = Common.GetInstance<ILocalFileService>();

    #endregion

    #region Properties

    /// <summary>
    /// True whenever no default name is held, which covers both a null constructor argument and a
    /// name cleared after a successful save.
    /// </summary>
    public bool UserHasBeenPromptedForNewDefaultFilename => _defaultNewFilename is null;

    /// <summary>
    /// Resolved from the container on first access and cached statically. Because of the ??=
    /// assignment, a null result is retried on the next access.
    /// </summary>
    public static IAnalytics Analytics => _analytics ??= CymeNia.Common.DI.Container.GetInstance<IAnalytics>();

    /// <summary>
    /// Tablets get 100 on the left, top and right and 50 at the bottom. Other devices get the
    /// two-value Thickness: 25 horizontally and 50 vertically.
    /// </summary>
    private static Thickness PopupPadding => DeviceInfo.Idiom == DeviceIdiom.Tablet ? new(100, 100, 100, 50) : new(25, 50);

    #endregion

    #region Constructor

    public SaveFileHelper(Func<string, Task<bool>> saveInternalFunc, string defaultNewFilename = null)
    {
        _saveInternalFunc = saveInternalFunc;
        _defaultNewFilename = defaultNewFilename;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns false without saving if another operation holds the lock or the user cancels the
    /// prompt. When promptForFilenameIfIsDefaultNewFilename is false, the file is saved under its
    /// path relative to the user files directory.
    /// </summary>
    public async Task<bool> SaveFile(string currentFilename, bool promptForFilenameIfIsDefaultNewFilename)
    {
        if (!await _threadSafetyLock.WaitAsync(0))
        {
            return false;
        }

        try
        {
            // This is the starting target; the prompt below may replace it.
            var filename = _localFileService.GetPathRelativeToUserFilesDirectory(currentFilename);

            // Prompt for a filename if necessary
            if (promptForFilenameIfIsDefaultNewFilename && !string.IsNullOrWhiteSpace(_defaultNewFilename))
            {
                // Remove extension for ELMLite
                currentFilename =
                    Common.IsELMLite ? Path.GetFileNameWithoutExtension(currentFilename) : currentFilename;

                // The restriction lets the user keep the original name. A null result means
                // cancel, so nothing is saved and no analytics are logged.
                filename = await PromptForUniqueFilename(
                    "SaveLabelView_LabelFileSaveAs".Localize(),
                    currentFilename,
                    SaveLabelViewModel.FilenameRestriction.FileMustNotExistUnlessMatchesOriginal, false);
                if (filename is null)
                {
                    return false;
                }
            }

            // Applies only in ELMLite to ELMLite labels. For example, "Shelf" becomes "Shelf.bmm",
            // while "Shelf.BMM" is left unchanged because the check ignores case.
            if (Common.IsELMLite && LabelDesignFile.Instance.IsELmLiteLabel && !filename.EndsWith(".bmm", StringComparison.OrdinalIgnoreCase))
            {
                filename += ".bmm";
            }

            var saveSuccessful = await _saveInternalFunc(filename);

            if (saveSuccessful)
            {
                Common.UpdateRecentFiles(filename);
            }


            // Reset our new default filename if we are prompting for a new file name these times, regardless of whether we saved or not.
            if (saveSuccessful && promptForFilenameIfIsDefaultNewFilename)
            {
                _defaultNewFilename = null;
            }

            // Logged after every attempt that reached the save function, whether the save
            // succeeded or not.
            AnalyticsHelper.TryLogAnalytics(() => Analytics?.LogEvent(
                "Files",
                "File Saved",
                LabelDesignFile.Instance.LabelDesignFileId));

            return saveSuccessful;
        }
        finally
        {
            _threadSafetyLock.Release();
        }
    }

    /// <summary>
    /// Unlike SaveFile, this always prompts, and it passes currentFilename to the prompt with its
    /// extension intact. A successful save also clears the default name, so later SaveFile calls no
    /// longer prompt.
    /// </summary>
    public async Task<bool> SaveFileAs(string currentFilename)
    {
        if (!await _threadSafetyLock.WaitAsync(0))
        {
            return false;
        }

        try
        {
            var filename = await PromptForUniqueFilename(
                "SaveLabelView_LabelFileSaveAs".Localize(),
                currentFilename,
                SaveLabelViewModel.FilenameRestriction.FileMustNotExistUnlessMatchesOriginal, false);
            if (filename is null)
            {
                return false;
            }
            
            var saveSuccessful = await _saveInternalFunc(filename);

            if (saveSuccessful)
            {
                _defaultNewFilename = null;
                Common.UpdateRecentFiles(filename);
            }

            AnalyticsHelper.TryLogAnalytics(() => Analytics?.LogEvent(
                "Files",
                "File Saved",
                LabelDesignFile.Instance.LabelDesignFileId));

            return saveSuccessful;
        }
        finally
        {
            _threadSafetyLock.Release();
        }
    }

    public async Task<bool> RenameFile(string currentFilename)
    {
        if (!await _threadSafetyLock.WaitAsync(0))
        {
            return false;
        }

        try
        {
            // Captured before the extension is stripped below, so the later delete and
            // recent-files update work from the unstripped relative path.
            var originalFilename = _localFileService.GetPathRelativeToUserFilesDirectory(currentFilename);

            // Remove extension for ELMLite
            currentFilename = Common.IsELMLite ? Path.GetFileNameWithoutExtension(currentFilename) : currentFilename;

            // FileMustNotExist rejects even the current name, so a rename always targets a
            // different file than the original.
            var filename = await PromptForUniqueFilename(
                "RenameFile_RenameLabelFileAs".Localize(),
                currentFilename,
                SaveLabelViewModel.FilenameRestriction.FileMustNotExist, false);
            if (filename is null)
            {
                return false;
            }

            // The rename writes a file under the new name through the same save function. The old
            // file is removed separately below.
            var renameSuccessful = await _saveInternalFunc(filename);

            if (renameSuccessful)
            {
                // Ignore case to fix an issue where the .BMM extension is uppercase but path.getfilename returns lowercase
                if (Path.GetFileName(originalFilename).Equals(_defaultNewFilename, StringComparison.OrdinalIgnoreCase))
                {
                    Common.UpdateRecentFiles(filename);
                }
                else
                {
                    // A failed delete is logged and swallowed, so the method still returns true
                    // once the new name was saved.
                    try
                    {
                        _localFileService.DeleteFile(originalFilename);
                        
                        if (Common.IsELMLite)
                        {
                            originalFilename += ".bmm";
                        }
                        // Both the new and old names go to the recent-files update. Under ELMLite,
                        // the old name gets .bmm appended first.
                        Common.UpdateRecentFiles(filename, originalFilename);
                    }
                    catch (Exception ex)
                    {
                        Instance.Error(GetType(), ex, "Error when trying to delete original file after a rename.");
                    }
                }

                _defaultNewFilename = null;
            }
            
            // Logged whether or not the rename succeeded. A cancelled prompt returns earlier and
            // logs nothing.
            AnalyticsHelper.TryLogAnalytics(() => Analytics?.LogEvent(
                "Files",
                "File Renamed", 
                LabelDesignFile.Instance.LabelDesignFileId));

            return renameSuccessful;
        }
        finally
        {
            _threadSafetyLock.Release();
        }
    }

    /// <summary>
    /// Returns null when another operation holds the lock, on error, or when the popup's callback
    /// fires before any button is chosen.
    /// </summary>
    public async Task<SaveSettingEnum?> GetSaveFileOnExitPreference()
    {
        if (!await _threadSafetyLock.WaitAsync(0))
        {
            return null;
        }

        try
        {
            // Once the user has been asked, the stored setting is returned without showing any
            // popup.
            if (AppSettings.HasAlreadyPromptedUserForPreferredSaveSetting)
            {
                return AppSettings.LabelSaveSetting;
            }

            // Created before the popup is built and opened, so button taps complete the source
            // this call awaits.
            _saveSettingTaskCompletionSource = new TaskCompletionSource<SaveSettingEnum?>();

            var popupMessageView = new MultiButtonPopupMessage(new MultiButtonPopupMessageViewModel()
            {
                TitleText = "SaveFileOnClose_Title".Localize(),
                MessageText = "SaveFileOnClose_FirstTimeText".Localize(),
                ButtonItems = new ObservableCollection<MultiButtonPopupMessageButtonItem>()
                {
                    new()
                    {
                        // Each of the three buttons persists its setting, closes the popup and
                        // completes the source through StoreSaveFileExitPreference.
                        Text = "SaveSetting_Always".Localize().ToUpper(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalOkButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await StoreSaveFileExitPreference(SaveSettingEnum.SaveSetting_Always), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file preference.");
                            }),
                    },
                    new()
                    {
                        Text = "SaveSetting_Ask".Localize().ToUpper(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalOkButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await StoreSaveFileExitPreference(SaveSettingEnum.SaveSetting_Ask), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file preference.");
                            }),
                    },
                    new()
                    {
                        Text = "SaveSetting_Never".Localize().ToUpper(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalOkButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await StoreSaveFileExitPreference(SaveSettingEnum.SaveSetting_Never), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file preference.");
                            }),
                    }
                },
            }, () =>
            {
                // The callback passed with the view model completes the source with null. Because
                // TrySetResult ignores an already completed source, a button's choice is never
                // overwritten.
                _saveSettingTaskCompletionSource?.TrySetResult(null);
            });

            await Common.CustomNavigation.OpenPopup(popupMessageView, PopupPadding);
                

            // The lock is held until the user answers, so other save operations started meanwhile
            // return false or null.
            return await _saveSettingTaskCompletionSource.Task;
        }
        catch (Exception ex)
        {
            Instance.Error(GetType(), ex, "Error when attempting to get the file save on exit preference.");
            _saveSettingTaskCompletionSource?.TrySetResult(null);
            return null;
        }
        finally
        {
            _threadSafetyLock.Release();
        }
    }
    
    /// <summary>
    /// Yields Save, Discard or Cancel from the buttons. It yields null when another operation holds
    /// the lock, on error, or when the popup's callback fires first.
    /// </summary>
    public async Task<AskToSaveFileResult?> AskToSaveFile()
    {
        if (!await _threadSafetyLock.WaitAsync(0))
        {
            return null;
        }

        // For example, a file named "Shelf.bmm" is shown as "Shelf" under ELMLite and as
        // "Shelf.bmm" otherwise.
        var displayedFileName = Common.IsELMLite
            ? Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName)
            : Path.GetFileName(LabelDesignFile.Instance.FileName);
        try
        {
            var popupMessageView = new MultiButtonPopupMessage(new MultiButtonPopupMessageViewModel()
            {
                TitleText = "SaveFileOnClose_Title".Localize(),
                MessageText = string.Format("SaveFileOnClose_Text".Localize(), displayedFileName),
                ButtonItems = new ObservableCollection<MultiButtonPopupMessageButtonItem>()
                {
                    new()
                    {
                        Text = "SAVE".Localize(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalOkButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await OnAskToSaveFileResult(AskToSaveFileResult.Save), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file option.");
                            }),
                    },
                    new()
                    {
                        Text = "SaveFileOnClose_Discard".Localize(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalOkButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await OnAskToSaveFileResult(AskToSaveFileResult.Discard), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file option.");
                            }),
                    },
                    new()
                    {
                        Text = "CANCEL".Localize(),
                        Style = Application.Current!.Resources[nameof(Styles.DarkModalCancelButtonStyle)] as Style,
                        Command = new AsyncCommand(
                            async () => await OnAskToSaveFileResult(AskToSaveFileResult.Cancel), onException: cmdEx =>
                            {
                                Instance.Error(GetType(), cmdEx, "Error when tapping save file option.");
                            }),
                    }
                },
            }, () =>
            {
                // Completes with null; TrySetResult leaves a result already set by a button
                // untouched.
                _askToSaveFileCompletionSource?.TrySetResult(null);
            });

            // Created before the popup opens, so a button tap cannot find a missing or old source.
            _askToSaveFileCompletionSource = new TaskCompletionSource<AskToSaveFileResult?>();

            await Common.CustomNavigation.OpenPopup(popupMessageView, PopupPadding);

            return await _askToSaveFileCompletionSource.Task;
        }
        catch (Exception ex)
        {
            Instance.Error(GetType(), ex, "Error when attempting to ask user to save the file.");
            _askToSaveFileCompletionSource?.TrySetResult(null);
            return null;
        }
        finally
        {
            _threadSafetyLock.Release();
        }
    }

    /// <summary>
    /// Static and outside the instance lock. It returns the filename confirmed with OK, or null
    /// when Cancel is tapped.
    /// </summary>
    public static async Task<string> PromptForUniqueFilename(string title, string initialFilename,
        SaveLabelViewModel.FilenameRestriction filenameRestriction, bool isStoreOnPrinter)

    {
        var vm = new SaveLabelViewModel(initialFilename, filenameRestriction, isStoreOnPrinter)
        {
            Title = title,
            OkCommand = new AsyncCommand<string>(
                async filename =>
                {
                    // The popup is closed before the source completes, so the awaiting caller
                    // resumes with the popup already gone.
                    await Common.CustomNavigation.ClosePopupAsync();
                    _showSaveLabelViewTaskCompletionSource?.TrySetResult(filename);
                }, onException: ex =>
                {
                    Instance.Error(typeof(SaveFileHelper), ex, "Error when executing ok command.");
                }),
            CancelCommand = new AsyncCommand(
                async () =>
                {
                    await Common.CustomNavigation.ClosePopupAsync();
                    _showSaveLabelViewTaskCompletionSource?.TrySetResult(null);
                }, onException: ex =>
                {
                    Instance.Error(typeof(SaveFileHelper), ex, "Error when executing cancel command.");
                }),
        };
        var view = new SaveLabelPopup(vm);
        // Assigned just before opening, which replaces any earlier source. The commands read the
        // field only when tapped, so they complete this one.
        _showSaveLabelViewTaskCompletionSource = new TaskCompletionSource<string>();
        await Common.CustomNavigation.OpenPopup(view, PopupPadding);
        // Focus is requested on the main thread after the popup has been opened, since it touches
        // the text input.
        await MainThread.InvokeOnMainThreadAsync(vm.SetFocusToTextInput);
        return await _showSaveLabelViewTaskCompletionSource.Task;
    }

    /// <summary>
    /// Opens the popup and returns without waiting for the user; closing is left to AcceptAction.
    /// </summary>
    public static async Task ShowSaveFileConfirmationPopup(string title, string message)
    {
        var vm = new MessageViewWithSwitchViewModel()
        {
            Title = title,
            Message = message,
            SwitchText = "CloseTemplateView_DoNotShow".Localize(),
            AcceptText = "CloseTemplateView_GotIt".Localize(),
        };

        vm.AcceptAction = () =>
        {
            try
            {
                MessageViewWithSwitchCloseAction(vm);
            }
            catch (Exception ex)
            {
                Instance.Error(typeof(SaveFileHelper), ex, "Error when tapping to close save confirmation popup.");
            }
        };

        var view = new MessageViewWithSwitchPopup(vm);
        await Common.CustomNavigation.OpenPopup(view, PopupPadding);
    }

    internal static async Task MessageViewWithSwitchCloseAction(MessageViewWithSwitchViewModel popupMessageView)
    {
        await Common.CustomNavigation.ClosePopupAsync();

        // For example, turning on the "do not show" switch stores false, while leaving it off
        // stores true. The setting is written only after the popup closes.
        AppSettings.ShowSaveConfirmationPopup = !popupMessageView.IsSwitchToggled;
    }

    private async Task StoreSaveFileExitPreference(SaveSettingEnum saveSettingEnum)
    {
        // Persisted before the popup closes, so the choice is stored even if closing throws.
        AppSettings.LabelSaveSetting = saveSettingEnum;
        await Common.CustomNavigation.ClosePopupAsync();
        _saveSettingTaskCompletionSource?.TrySetResult(saveSettingEnum);
    }

    private async Task OnAskToSaveFileResult(AskToSaveFileResult result)
    {
        await Common.CustomNavigation.ClosePopupAsync();
        // Completes only after the popup has closed, matching the order used by the filename
        // prompt.
        _askToSaveFileCompletionSource?.TrySetResult(result);
    }

    #endregion

    #region Enums

    /// <summary>
    /// Returned as a nullable value by AskToSaveFile, where null stands for a held lock, a failure,
    /// or the popup closing without a choice.
    /// </summary>
    public enum AskToSaveFileResult
    {
        Cancel,
        Discard,
        Save,
    }

    #endregion
}

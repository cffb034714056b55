/*
 * Runs the home page's recent-files list and its voice entry flow. A tapped thumbnail or a file
 * picked through the location page is opened through Common.OpenFileAndHandleExceptions and routed
 * by its ApplicationType to the pipemarker, safety or general editor. A long-press style options
 * path records the chosen thumbnail in _selectedThumbnail, which the delete and duplicate actions
 * later read. Delete, duplicate and open update the persisted AppSettings.FileHistory and reload
 * the list. The voice path shows a four-step first-time walkthrough until its seen flag is set,
 * then starts listening and shows the voice prompt over the shared PopupMenuBackground.
 */
using System.ComponentModel;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.Services;
using BelneNor.ViewModels;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using PE.LabelProperties;
using System.Runtime.CompilerServices;
using PE.MonitoringEngine;
using PE.LabelEditor;
using System.IO;
using CymeNia.Logging;
using CloudFileProvider.ServiceProxy.RequestObjects;
using Microsoft.Maui.ApplicationModel;
using PE.PrinterServices;
using System.Threading.Tasks;
using System.Linq;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using BelneNor.Pages;
using CymeNia.Common;
using static CymeNia.Common.DI;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages
{
	public partial class HomePage
	{
        /// <summary>
        /// Opens the tapped recent file: the spinner shows first, the file is read through the
        /// local file service, and the editor chosen by the file's ApplicationType receives it with
        /// OpenFromLocation.FromRecent. Any exception is logged rather than rethrown, and the
        /// finally block hides the spinner on every path, including the early returns.
        /// </summary>
        async void ThumbnailsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            try
            {
                using (AnalyticsHelper.StartSuperEvent("LoadFileActionSuperEvent"))
                {
                    ILocalFileService fileService = Common.GetInstance<ILocalFileService>();
                    var (file, localFilePath) = await Common.OpenFileAndHandleExceptions(fileService, (e.Item as ThumbnailData).FilePath, null);
                    if (file == null)
                    {
                        // Exception happened. Hide loading spinner and don't open file.
                        await Common.CustomNavigation.HideLoadingSpinner();
                        return;
                    }

                    // Pipemarker files are opened inside the pushed PipemarkerListPage, and their
                    // local path becomes the default location for the next open.
                    if (file.ApplicationType == AppDefaults.AppType.UsPipemarker)
                    {
                        // Open pipemarker layout editor and load file.
                        var pipemarkerListPage = new PipemarkerListPage();
                        await Common.CustomNavigation.PushAsync(pipemarkerListPage);
                        await pipemarkerListPage.OpenLabel(file, localFilePath, OpenFromLocation.FromRecent, fileService);
                        AppSettings.LastOpenedLabelPath = localFilePath;
                    }
                    else if (file.ApplicationType == AppDefaults.AppType.Safety)
                    {
                        // Open safety label editor and load file.
                        var safetyEditorPage = new SafetyEditorPage();
                        await Common.CustomNavigation.PushAsync(safetyEditorPage);
                        safetyEditorPage.OpenLabel(file, localFilePath);
                    }
                    else
                    {
                        // General labels go through EditorPage, which either navigates to itself
                        // or prompts at print; printer info loading on appearing is turned off for
                        // this route.
                        EditorPage editorPage = new EditorPage(fileService, false) { LoadPrinterInfoOnAppearing = false };
                        LoadedFileSuccess status = await editorPage.NavigateToEditorPageOrPromptAtPrint(file, localFilePath, OpenFromLocation.FromRecent);

                        // The spinner is hidden before the error popup so the popup is not covered
                        // by it; the finally block hides it again harmlessly.
                        await Common.CustomNavigation.HideLoadingSpinner();

                        // Only a successful load records the path; a Failed status shows a
                        // localized error, and any other status does nothing further.
                        if (status == LoadedFileSuccess.Successful)
                        {
                            AppSettings.LastOpenedLabelPath = localFilePath;
                        }
                        else if (status == LoadedFileSuccess.Failed)
                        {
                            await Common.CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"), StringExtensions.Localize("DisplayLabelFailedErrorMessage"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when trying to open a recent file from the home page.");
            }
            finally
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }
        }

        /// <summary>
        /// Shows the file options menu for one thumbnail, but only when its file still exists; an
        /// empty or null path is ignored silently.
        /// </summary>
        async Task ShowRecentFileOptions(ThumbnailData thumbnailData)
        {
            string filePath = thumbnailData?.FilePath;
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var fileService = Common.GetInstance<ILocalFileService>();
            if (await fileService.FileExists(new PathRequest() { Path = filePath }))
            {
                // Kept so OnDelete, DeleteFile and OnDuplicate know which file the menu acts on.
                _selectedThumbnail = thumbnailData;

                // These flags describe the selected file's type; IsTemplateOrLabelMark is true for
                // a template or for any label-mark file.
                IsTemplate = _selectedThumbnail.FilePath.FileExtensionToFileTypeFamily() == FileTypeFamilies.Template;
                IsTemplateOrLabelMark = _selectedThumbnail.FilePath.IsLabelMarkFile() || IsTemplate;

                this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
                this.FileOptionsMenu.IsVisible = this.PopupMenuBackground.IsVisible = true;
            }
            else
            {
                // A missing file gets a localized notice, and the recent list is reloaded from
                // settings.
                await DisplayAlert(StringExtensions.Localize("FileRemovedTitle"), StringExtensions.Localize("FileRemovedText"), StringExtensions.Localize("OK"));
                LoadRecentFiles();
            }
        }

        /// <summary>
        /// Swaps the options menu for a delete confirmation: the menu hides while the dark backdrop
        /// stays, and the popup is added to MainLayout with both handlers attached.
        /// </summary>
        void OnDelete()
        {
            this.FileOptionsMenu.IsVisible = false;

            var deleteFilePopup = new DeleteFileView(System.IO.Path.GetFileName(_selectedThumbnail.FilePath));
            deleteFilePopup.CancelEvent += CancelDelete;
            deleteFilePopup.DeleteEvent += DeleteFile;

            this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
            AbsoluteLayout.SetLayoutFlags(deleteFilePopup, AbsoluteLayoutFlags.All);
            // With all flags proportional, the popup is centred horizontally, placed 15% down, 80%
            // of the layout wide, with its height sized to content.
            AbsoluteLayout.SetLayoutBounds(deleteFilePopup, new Rect(0.5, 0.15, 0.8, AbsoluteLayout.AutoSize));

            MainLayout.Children.Add(deleteFilePopup);
        }

        /// <summary>
        /// Confirms deletion: detaches both handlers from the popup, removes it, deletes the file
        /// and drops its entry from the persisted history.
        /// </summary>
        void DeleteFile(object sender, EventArgs args)
        {
            ILocalFileService localFileService = DI.Container.GetInstance<ILocalFileService>();
            if (sender is DeleteFileView deleteFilePopup)
            {
                deleteFilePopup.CancelEvent -= CancelDelete;
                deleteFilePopup.DeleteEvent -= DeleteFile;

                // The popup must leave MainLayout before OnHideMenu runs, because OnHideMenu
                // returns early while any DeleteFileView is still a child.
                MainLayout.Children.Remove(deleteFilePopup);

                localFileService.DeleteFile(_selectedThumbnail.FilePath);

                var fileHistoryList = AppSettings.FileHistory.ToList();
                // History entries are compared by exact string, so the absolute path is converted
                // to the form relative to the user files directory before removal.
                var relativeFilePath = localFileService.GetRelativePathFromUserFilesDirectory(_selectedThumbnail.FilePath);

                fileHistoryList.Remove(relativeFilePath);
                AppSettings.FileHistory = fileHistoryList;

                OnHideMenu();
                LoadRecentFiles();

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Files",
                                               "File Options Used",
                                               _analyticsLabelDelete);
                });
            }
        }

        /// <summary>
        /// Dismisses the delete popup without deleting: handlers are detached, the popup removed,
        /// the backdrop made transparent and the menu hidden, again in that order so OnHideMenu is
        /// not blocked.
        /// </summary>
        void CancelDelete(object sender, EventArgs args)
        {
            if (sender is DeleteFileView deleteFilePopup)
            {
                deleteFilePopup.CancelEvent -= CancelDelete;
                deleteFilePopup.DeleteEvent -= DeleteFile;

                MainLayout.Children.Remove(deleteFilePopup);

                this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewTransparentBackgroundViewStyle"] as Style;
                OnHideMenu();
            }
        }

        /// <summary>
        /// Shows the first step of the voice walkthrough over the dark backdrop and disables the
        /// voice button until CloseFirstTimeVoice re-enables it.
        /// </summary>
        public void ShowFirstTimeVoice()
        {
            this.FirstTimeVoice.IsVisible = true;
            this.FirstTimeVoice.Content = Common.GetInstance<FirstTimeVoiceOne>();
            this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
            this.PopupMenuBackground.IsVisible = true;
            this.VoiceButton.IsEnabled = false;
        }

        /// <summary>
        /// Steps run One, Two, Three, Four; any other content, including Four, closes the
        /// walkthrough.
        /// </summary>
        void FirstTimeVoiceNext()
        {
            // Advance to the next step in the first time voice instruction.
            if (this.FirstTimeVoice.Content is FirstTimeVoiceOne)
            {
                this.FirstTimeVoice.Content = Common.GetInstance<FirstTimeVoiceTwo>();
            }
            else if (this.FirstTimeVoice.Content is FirstTimeVoiceTwo)
            {
                this.FirstTimeVoice.Content = Common.GetInstance<FirstTimeVoiceThree>();
            }
            else if (this.FirstTimeVoice.Content is FirstTimeVoiceThree)
            {
                this.FirstTimeVoice.Content = Common.GetInstance<FirstTimeVoiceFour>();
            }
            else
            {
                // User is on last screen of the first time voice instruction, the next button was a close button.
                CloseFirstTimeVoice();
            }
        }

        /// <summary>
        /// Hides the walkthrough and backdrop, then marks it seen before calling StartVoice, so
        /// StartVoice goes on to listen instead of showing the walkthrough again.
        /// </summary>
        void CloseFirstTimeVoice()
        {
            this.FirstTimeVoice.IsVisible = false;
            this.FirstTimeVoice.Content = null;
            this.PopupMenuBackground.IsVisible = false;
            AppSettings.IsFirstTimeVoiceInstructionSeen = true;
            this.VoiceButton.IsEnabled = true;
            StartVoice();
        }

        /// <summary>
        /// Starts voice input: without internet it shows a localized message and stops; before the
        /// walkthrough has been seen it shows that instead; otherwise it starts the voice service
        /// listening and opens the prompt.
        /// </summary>
        void StartVoice()
        {
            if (!IsInternetAvailable())
            {
                Common.CustomNavigation.DisplayAlertMessage(StringExtensions.Localize("SyranexVoice"), StringExtensions.Localize("SyranexVoiceNoInternetConnection"));
                return;
            }

            if (!AppSettings.IsFirstTimeVoiceInstructionSeen)
            {
                ShowFirstTimeVoice();
                return;
            }

            if (AppSettings.IsFirstTimeVoiceInstructionSeen)
            {
                Common.GetInstance<ISyranexVoiceService>().StartListening();
            }

            this.VoicePrompt.IsVisible = true;
            this.VoicePrompt.Content = Common.GetInstance<VoiceView>();

            // Phones get a prompt 344 wide and 350 high and tablets 400 by 350; other idioms keep
            // the bounds the prompt already had.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(this.VoicePrompt, new Rect(0.5, 0.5, 344, 350));
            }
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                AbsoluteLayout.SetLayoutBounds(this.VoicePrompt, new Rect(0.5, 0.5, 400, 350));
            }
            this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
            this.PopupMenuBackground.IsVisible = true;
        }

        /// <summary>
        /// Closes the voice prompt, letting the VoiceView clean up before its content is cleared;
        /// the sender is not used, and OnHideMenu passes null.
        /// </summary>
        void CloseVoicePrompt(ITranscriptionService sender)
        {
            if (VoicePrompt.Content is VoiceView voiceView)
            {
                voiceView.Cleanup();
            }

            VoicePrompt.Content = null;
            this.VoicePrompt.IsVisible = false;
            this.PopupMenuBackground.IsVisible = false;
        }

        /// <summary>
        /// Shows the first-time voice bubble above the bottom toolbar, with a dark scrim over the
        /// area above it, and disables the voice button.
        /// </summary>
        void ShowFirstTimeVoiceBubble()
        {
            // Set height of the bubble view
            var bubbleHeight = (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Phone) ? BottomToolbar.Height + 30 : BottomToolbar.Height;

            // The bubble starts at x 0 and y equal to the layout height minus the bubble height,
            // and spans the full layout width; with an 800-high layout and 90-high bubble, y is
            // 710.
            var bubbleView = new FirstTimeVoiceBubbleView(0,
                                                          MainLayout.Height - bubbleHeight,
                                                          MainLayout.Width);

            // The bubble's got-it button routes to HideFirstTimeVoiceArea.
            bubbleView.AddGotItButtonTappedEvent += (object o, EventArgs e) => HideFirstTimeVoiceArea();

            var backGroundView = new BoxView();
            // The scrim is kept in _firstTimeBubbleScrim so other members can reach it after this
            // method returns.
            _firstTimeBubbleScrim = backGroundView;

            backGroundView.Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"];
            MainLayout.Children.Add(backGroundView);
            AbsoluteLayout.SetLayoutFlags(backGroundView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(backGroundView, new Rect(0, 0, 1, MainLayout.Height - bubbleHeight));

            // Added after the scrim, so the bubble is drawn above it.
            MainLayout.Children.Add(bubbleView);

            this.VoiceButton.IsEnabled = false;
        }

        /// <summary>
        /// Opens the file location page filtered to labels and templates, starting at the last
        /// opened label path, with OnOpenLabelFileSelected as the selection callback.
        /// </summary>
        async Task OnOpenLabel()
        {
            // If the delete dialog is on top of the menu, ignore any other operations
            if (MainLayout.Children.FirstOrDefault(d => d.GetType() == typeof(DeleteFileView)) != null)
            {
                return;
            }

            OnHideMenu();

            var locationPage = new FileLocationPage(OnOpenLabelFileSelected, FileTypeFamilies.LabelOrTemplate)
            {
                DefaultFilePath = AppSettings.LastOpenedLabelPath
            };
            await Common.CustomNavigation.PushAsync(locationPage);
        }

        /// <summary>
        /// Opens a file chosen on the location page, picking a file service for where the file
        /// lives, routing it to the right editor and then cleaning the picker pages out of the
        /// navigation stack.
        /// </summary>
        async Task OnOpenLabelFileSelected(FileModel fileModel)
        {
            try
            {
                using (AnalyticsHelper.StartSuperEvent("LoadFileActionSuperEvent"))
                {
#pragma warning disable CS0612
                    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
#pragma warning restore CS0612
                    // Gives the spinner 100 ms to appear before the file open begins.
                    await Task.Delay(100);

                    // Create the corresponding file service instance based on the type of the source file.
                    IFileService fileService;
                    if (!fileModel.IsCloudFile)
                    {
                        fileService = Common.GetInstance<ILocalFileService>();
                    }
                    else if (fileModel is CloudFileModel cloudFileModel)
                    {
                        // If the file is the last actively opened file, the file can be opened by the ICloudFileService instance.
                        // Otherwise, create a file service instance based on the cloud file model.
                        fileService = new CloudFilePickerService(cloudFileModel);
                    }
                    else
                    {
                        // A cloud file that is not a CloudFileModel falls back to the shared cloud
                        // file service.
                        fileService = Common.GetInstance<ICloudFileService>();
                    }

                    var (file, localFilePath) = await Common.OpenFileAndHandleExceptions(fileService, fileModel.Path, async () =>
                    {
                        // Remove page from stack.
                        if (Common.CustomNavigation.NavigationStack.LastOrDefault() is FileBrowserPage)
                        {
                            await Common.CustomNavigation.PopAsync();
                        }
                    });

                    // A null file means the open failed; returning here still runs the finally
                    // block, so the spinner is hidden.
                    if (file == null)
                    {
                        // Exception happened. Don't open file.
                        return;
                    }

                    LoadedFileSuccess status;
                    if (file.ApplicationType == AppDefaults.AppType.UsPipemarker)
                    {
                        // Open pipemarker layout editor and load file.
                        var pipemarkerListPage = new PipemarkerListPage();
                        await Common.CustomNavigation.PushAsync(pipemarkerListPage);
                        await pipemarkerListPage.OpenLabel(file, localFilePath, OpenFromLocation.Local, fileService);
                        // The pipemarker and safety branches always count as successful; only the
                        // general editor reports a real status.
                        status = LoadedFileSuccess.Successful;
                        AppSettings.LastOpenedLabelPath = localFilePath;
                    }
                    else if (file.ApplicationType == AppDefaults.AppType.Safety)
                    {
                        // Open safety label editor and load file.
                        var safetyEditorPage = new SafetyEditorPage();
                        await Common.CustomNavigation.PushAsync(safetyEditorPage);
                        safetyEditorPage.OpenLabel(file, localFilePath);
                        status = LoadedFileSuccess.Successful;
                        AppSettings.LastOpenedLabelPath = localFilePath;
                    }
                    else
                    {
                        EditorPage editorPage = new EditorPage(fileService, false) { LoadPrinterInfoOnAppearing = false };
                        status = await editorPage.NavigateToEditorPageOrPromptAtPrint(file, localFilePath, OpenFromLocation.Local);
                    }

                    // After a successful load, the first FileBrowserPage and first
                    // FileLocationPage found on the stack are removed, so going back from the
                    // editor skips the picker pages.
                    if (status == LoadedFileSuccess.Successful)
                    {
                        var filebrowserPage = Common.CustomNavigation.NavigationStack
                                                                     .FirstOrDefault(p => p is FileBrowserPage);
                        if (filebrowserPage is not null)
                        {
                            Common.CustomNavigation.RemovePage(filebrowserPage);
                        }

                        var locationPage = Common.CustomNavigation.NavigationStack
                                                                  .FirstOrDefault(p => p is FileLocationPage);
                        if (locationPage is not null)
                        {
                            Common.CustomNavigation.RemovePage(locationPage);
                        }
                    }

                    // The recent list reloads whatever the status, so a newly opened file can
                    // appear.
                    LoadRecentFiles();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when trying to open a file from the home page.");
            }
            finally
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }

        }

        /// <summary>
        /// Hides the topmost overlay: an open voice prompt is closed alone, an open delete popup
        /// blocks everything, and otherwise the backdrop turns transparent and both it and the
        /// options menu hide.
        /// </summary>
        void OnHideMenu()
        {
            if (this.VoicePrompt.IsVisible)
            {
                CloseVoicePrompt(null);
                return;
            }

            // If the delete dialog is on top of the menu, ignore any other operations
            if (MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(DeleteFileView)) != null)
            {
                return;
            }

            this.PopupMenuBackground.Style = Application.Current.Resources["BoxViewTransparentBackgroundViewStyle"] as Style;
            this.PopupMenuBackground.IsVisible = this.FileOptionsMenu.IsVisible = false;
        }

        /// <summary>
        /// Copies the selected file beside the original under a unique name and puts the copy at
        /// the front of the recent list.
        /// </summary>
        async Task OnDuplicate()
        {
            try
            {
                var fileService = Common.GetInstance<ILocalFileService>();
                using (Stream fileStream = await fileService.OpenFile(new PathRequest() { Path = _selectedThumbnail.FilePath }))
                {
                    // A null stream hides the menu and returns at once, skipping the final hide
                    // and reload below.
                    if (fileStream == null)
                    {
                        this.FileOptionsMenu.IsVisible = false;
                        return;
                    }

                    var uniqueFileName = await GetUniqueNewFilename(_selectedThumbnail.FilePath);
                    var selectedFileDirectory = Path.GetDirectoryName(_selectedThumbnail.FilePath);
                    // On iOS the copy always goes to the user files directory, matching the
                    // directory GetUniqueNewFilename checks.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        selectedFileDirectory = AppSettings.ApplicationUserFilesDirectoryPath;
                    }

                    var copiedFilePath = Path.Combine(selectedFileDirectory, uniqueFileName);

                    await fileService.SaveFileAsync(copiedFilePath, fileStream);

                    // Copies inside the user files directory are stored in history by file name
                    // alone and others by full path, e.g. a copy saved as "Tag - Copy.lbl" there
                    // is recorded as just that name.
                    var relativeFilePath = selectedFileDirectory == AppSettings.ApplicationUserFilesDirectoryPath
                                               ? uniqueFileName
                                               : copiedFilePath;
                    UpdateRecentFiles(relativeFilePath);

                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        Common.Analytics?.LogEvent("Files",
                                                   "File Options Used",
                                                   _analyticsLabelDuplicate);
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the menu is still hidden and the list reloaded
                // afterwards.
                ProxyLogger.Instance.Error(GetType(), ex, $"Error duplicating file {_selectedThumbnail.FilePath}.");
            }

            OnHideMenu();
            this.FileOptionsMenu.IsVisible = false;
            LoadRecentFiles();
        }

        /// <summary>
        /// Finds a free copy name in the directory where OnDuplicate will save the copy, which on
        /// iOS is the user files directory.
        /// </summary>
        static async Task<string> GetUniqueNewFilename(string fileToCopy)
        {
            var directoryPath = Path.GetDirectoryName(fileToCopy);
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                directoryPath = AppSettings.ApplicationUserFilesDirectoryPath;
            }

            var fileService = Common.GetInstance<ILocalFileService>();
            // For "Tag.lbl" the first candidate is "Tag - Copy.lbl"; when taken, the loop tries
            // "Tag - Copy (1).lbl", "Tag - Copy (2).lbl" and so on, with no upper bound.
            var filename = Path.GetFileNameWithoutExtension(fileToCopy) + " - Copy" + Path.GetExtension(fileToCopy);

            if (!await fileService.FileExists(new PathRequest() { Path = Path.Combine(directoryPath, filename) }))
            {
                return filename;
            }

            var filenameNumber = 1;
            while (true)
            {
                filename = $"{Path.GetFileNameWithoutExtension(fileToCopy)} - Copy ({filenameNumber}){Path.GetExtension(fileToCopy)}";
                if (!await fileService.FileExists(new PathRequest() { Path = Path.Combine(directoryPath, filename) }))
                {
                    return filename;
                }

                filenameNumber++;
            }
        }

        /// <summary>
        /// Updates the persisted history list: with an index the entry at that position is replaced
        /// in place, otherwise the path moves to the front without duplicates.
        /// </summary>
        void UpdateRecentFiles(string filepath, int? index = null)
        {
            var fileHistoryList = AppSettings.FileHistory.ToList();
            // The index must be below the list's count, or RemoveAt throws.
            if (index is not null)
            {
                // remove the item at the specified position
                fileHistoryList.RemoveAt(index.Value);

                // then insert the item at the position
                fileHistoryList.Insert(index.Value, filepath);
            }
            else
            {
                // Matching is by exact string, so the same file recorded once relatively and once
                // absolutely counts as two entries.
                if (fileHistoryList.Contains(filepath))
                {
                    fileHistoryList.Remove(filepath);
                }

                fileHistoryList.Insert(0, filepath);
            }

            // only save maximum 10 items.
            if (fileHistoryList.Count > 10)
            {
                // With 12 entries, RemoveRange(10, 2) drops the last two, which are the oldest
                // when entries are added at the front.
                fileHistoryList.RemoveRange(10, fileHistoryList.Count - 10);
            }

            // Assigning the whole list back stores it; editing the copy alone would not persist
            // anything.
            AppSettings.FileHistory = fileHistoryList;
        }
    }
}

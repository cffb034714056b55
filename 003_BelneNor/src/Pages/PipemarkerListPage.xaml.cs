/*
 * Shows the pipemarkers and arrow tapes of one shared label design file as a list, and lets the
 * user add items, open them for editing, zoom, save, save-as, rename and share. After
 * construction, either InitializeEditorForNewPipemarker or OpenLabel must run. Each one binds the
 * view model to the design file, creates the SaveFileHelper that every save path uses, subscribes
 * to list preview taps, and may start a five-second auto-save timer. All saving goes through
 * SaveLabel into the helper, which calls back SaveInternal to serialize the file and write it.
 * Closing suspends auto-save, settles unsaved changes according to the save setting, then cleans
 * up and pops the page.
 */
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using SharedCommonUtilities;
using ImageProcessing;
using BelneNor.Enumeration;
using BelneNor.Models;
using System.Windows.Input;
using AppDefaults = BelneNor.Models.AppDefaults;
using Microsoft.Maui.Layouts;

namespace BelneNor.Pages;

public partial class PipemarkerListPage : BaseContentPage
{
    #region Class fields
    
    /// <summary>
    /// Backing fields for the lazily built commands. Each one is created on the first read of its
    /// property and reused after that.
    /// </summary>
    private ICommand _closeCommand;
    private ICommand _saveFileCommand;
    private ICommand _saveFileAsCommand;
    private ICommand _renameCommand;
    private ICommand _dismissFullPageDarkScrim;
    private ICommand _zoomOutCommand;
    private ICommand _zoomInCommand;
    private ICommand _addNewCommand;
    private ICommand _popupMenuCommand;
    private ICommand _shareLabelCommand;

    /// <summary>
    /// PerformFileSaveOnTimer returns this value to the dispatcher, so clearing it ends the timer
    /// at its next tick, not at once. OnClose and ExitEditorPage clear it; ResumeFileSaveTimer sets
    /// it again.
    /// </summary>
    private bool _continueFileSaveTimer = true;
    /// <summary>
    /// True once the auto-save timer has ended because the callback returned false.
    /// </summary>
    private bool _fileSaveTimerStopped;
    /// <summary>
    /// Stops OnSizeAllocated from repositioning the first-time add view on the first size pass with
    /// positive width and height. It is cleared right after that pass.
    /// </summary>
    private bool _isFirstTimeLaunch = true;
    /// <summary>
    /// Limits the insufficient-permissions popup in SaveInternal to one showing per page instance,
    /// so repeated failing saves such as auto-save ticks do not show it again.
    /// </summary>
    private bool _insufficientPermissionsMessageShown;
    
    /// <summary>
    /// The single view model for the page's lifetime. The list, the selection pages and the editor
    /// page all receive this same instance.
    /// </summary>
    private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
    
    /// <summary>
    /// Holds the category picked on the content selection page until OnPipeSizeSelected runs,
    /// because the size page reports only the size.
    /// </summary>
    private ChemicalCategoriesInfoModel _chemicalCategoriesInfoModel;
    
    /// <summary>
    /// Zoom bounds used by OnZoomOut and OnZoomIn. Starting from 1, halving reaches the minimum in
    /// two taps and doubling reaches the maximum in two taps.
    /// </summary>
    private const double _minimumZoomFactor = 0.25;
    private const double _maximumZoomFactor = 4;

    /// <summary>
    /// Null until the first size allocation, so the first call to OnSizeAllocated always gets past
    /// its orientation check.
    /// </summary>
    private bool? _oldOrientationIsPortrait;

    // SaveFile related
    private string _fullLocalFilePath;
    /// <summary>
    /// Generated untitled name. It is set and passed to SaveFileHelper only when a new pipemarker
    /// file is created.
    /// </summary>
    private string _newDefaultFilename;
    private bool _showCloseIcon = true;
    /// <summary>
    /// Created by InitializeEditorForNewPipemarker or OpenLabel. The close, save, rename, share and
    /// auto-save paths all dereference it, so one of those two methods must run first.
    /// </summary>
    private SaveFileHelper _saveFileHelper;

    #endregion Class fields

    #region Public commands and properties

    /// <summary>
    /// Async commands send their exceptions to the logger through onException instead of letting
    /// them reach the UI.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??=
        new AsyncCommand(OnClose, onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error when tapping to close the pipemarker editor."));

    public ICommand SaveFileCommand => _saveFileCommand ??=
        new AsyncCommand(OnSaveLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error when tapping to save the pipemarker file."));
    
    public ICommand SaveFileAsCommand => _saveFileAsCommand ??=
        new AsyncCommand(OnSaveAsLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error when tapping to save-as the pipemarker file."));
    
    public ICommand RenameCommand => _renameCommand ??=
        new AsyncCommand(OnRenameLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error when tapping to rename the pipemarker file."));
    
    /// <summary>
    /// Synchronous commands for dismissing the scrim, zooming and opening the popup menu.
    /// </summary>
    public ICommand DismissBackgroundCommand =>
        _dismissFullPageDarkScrim ??= new Command(OnDismissFullPageDarkScrim);
    
    public ICommand ZoomOutCommand => _zoomOutCommand ??= new Command(OnZoomOut);
    
    public ICommand ZoomInCommand => _zoomInCommand ??= new Command(OnZoomIn);
    
    public ICommand AddNewCommand => _addNewCommand ??= new AsyncCommand(OnNewPipemarker,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error when tapping to add a new pipemarker."));

    public ICommand PopupMenuCommand => _popupMenuCommand ??= new Command(ShowPopupMenu);
    
    /// <summary>
    /// Receives the tapped Label view as its parameter and passes it on to Common.ShareFile.
    /// </summary>
    public ICommand ShareLabelCommand => _shareLabelCommand ??= new AsyncCommand<Label>(OnShareLabelTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
            "Error sharing pipemarker from editor."));
    
    /// <summary>
    /// Reads the name from the shared LabelDesignFile singleton, not from the view model, so code
    /// that can change the file name raises PropertyChanged for FileName afterwards.
    /// </summary>
    public string FileName => Path.GetFileName(LabelDesignFile.Instance.FileName);
    
    public bool ShowCloseIcon
    {
        get => _showCloseIcon;
        set
        {
            // Raises PropertyChanged only when the value actually changes.
            if (_showCloseIcon != value)
            {
                _showCloseIcon = value;
                OnPropertyChanged(nameof(ShowCloseIcon));
            }
        }
    }

    #endregion Public commands and properties
    
    #region Page Lifecycle
    
    public PipemarkerListPage()
    {
        // The navigation bar is hidden because this page supplies its own top bar and close
        // command.
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
        _usPipemarkerViewModel = new UsPipemarkerViewModel();
        // Rebuild notifications from the view model, including those raised while the editor page
        // is shown, are forwarded to the list through this subscription.
        _usPipemarkerViewModel.ArrowTapeOrPipemarkerRebuiltEvent += OnArrowTapeOrPipemarkerRebuilt;
        RenderOverride.PreviewPrintOffsetX = 0;
        RenderOverride.PreviewPrintOffsetY = 0;
        // The page is its own binding context, so the XAML binds directly to the commands and
        // properties above.
        BindingContext = this;
    }

    /// <summary>
    /// Initializes the editor page for creating a new pipemarker label.
    /// Prepares the label design file, assigns a temporary filename, sets up the save file helper,
    /// and prepares the pipemarker list for interaction. If automatic file saving is enabled, starts
    /// a timer to periodically save the label design file.
    /// </summary>
    public async Task InitializeEditorForNewPipemarker()
    {
        // Resetting the singleton before CreateNew keeps no content from a previously open file.
        LabelDesignFile.Instance.Reset();

        var labelDesignFile = LabelDesignFile.Instance;
        _newDefaultFilename = await Common.GetUniqueNewFilename(
            "Pipemarker_DefaultFilenamePrefix".Localize(), ".BWS");
        labelDesignFile.CreateNew(_newDefaultFilename);
        _usPipemarkerViewModel.LabelDesignFile = labelDesignFile;

        OnPropertyChanged(nameof(FileName));

        // Only this constructor call receives the default name. PerformFileSaveOnTimer auto-saves
        // only after the helper's UserHasBeenPromptedForNewDefaultFilename becomes true.
        _saveFileHelper = new SaveFileHelper(SaveInternal, _newDefaultFilename);

        PipemarkerList.PipemarkerViewModel = _usPipemarkerViewModel;
        PipemarkerList.PreviewTappedEvent += PipemarkerList_PreviewTappedEvent;

        if (AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Always)
        {
            // The callback's bool result decides whether the timer keeps running; see
            // PerformFileSaveOnTimer.
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }
    }
    
    /// <summary>
    /// Opens the specified pipemarker label file in the editor, initializing all required state for editing.
    /// Loads the label design file, assigns it to the view model, parses pipemarker data, and updates the UI.
    /// Sets up file saving mechanisms, updates recent files, and begins periodic auto-save if enabled.
    /// Also logs analytics for file open events.
    /// </summary>
    /// <param name="labelDesignFile">The label design file to be opened and parsed for editing.</param>
    /// <param name="localFilePath">The local file system path to the pipemarker label file.</param>
    /// <param name="openFromLocation">Indicates how the file was opened (for example, from email or local storage).</param>
    /// <param name="fileService">The file service used to access the file (local or cloud-based).</param>
    public async Task OpenLabel(LabelDesignFile labelDesignFile, string localFilePath,
        OpenFromLocation openFromLocation, IFileService fileService)
    {
        _usPipemarkerViewModel.LabelDesignFile = labelDesignFile;
        // Parsing fills ArrowAndPipeInstanceModels, which the loop below adds to the list one by
        // one.
        _usPipemarkerViewModel.LoadFromDesignFile();
        PipemarkerList.PipemarkerViewModel = _usPipemarkerViewModel;

        // No default name is given here because an opened file already has its own name.
        _saveFileHelper = new SaveFileHelper(SaveInternal);

        // The list is filled on the main thread because adding items changes visible controls.
        // Items pass false, unlike the true that newly created items pass.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            foreach (var arrowAndPipeInstanceModelBase in _usPipemarkerViewModel.ArrowAndPipeInstanceModels)
            {
                await PipemarkerList.AddNewPipemarkerOrArrowTape(arrowAndPipeInstanceModelBase, false);
            }
        });
        
        OnPropertyChanged(nameof(FileName));

        AppSettings.LastOpenedLabelPath = localFilePath;
        Common.UpdateRecentFiles(localFilePath);
        PipemarkerList.PreviewTappedEvent += PipemarkerList_PreviewTappedEvent;

        if (AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Always)
        {
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }
        // Remembered so OnShareLabelTapped can tell that a saved copy exists on disk.
        _fullLocalFilePath = localFilePath;

        LogOpenFileAnalytics(localFilePath, openFromLocation, fileService);
    }
    
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Layout work runs only when the orientation differs from the last one seen. This skips
        // repeated size passes within one orientation.
        if (Common.GetInstance<IDevice>().IsPortraitOrientation == _oldOrientationIsPortrait)
            return;

        _oldOrientationIsPortrait = Common.GetInstance<IDevice>().IsPortraitOrientation;
        
        if (height > 0 && width > 0)
        {
            // First Time Add Button stuff
            if (MainLayout.Children.OfType<FirstTimeAddViewForNewPipemarker>().Any() && !_isFirstTimeLaunch)
            {
                // On iOS tablets the first-time view is hidden after a 100 ms delay instead of
                // being repositioned. The continuation runs only if the delay completes normally.
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Task.Delay(100).ContinueWith((t, o) => DeviceHelper.RunOnMainThreadAsync(HideFirstTimeAddView),
                        TaskContinuationOptions.OnlyOnRanToCompletion);
                }
                else
                {
                    SetUpFirstTimeAddButtonView();
                }
            }
            
            _isFirstTimeLaunch = false;

            // The popup menu is rebuilt so ShowPopupMenu recomputes its bounds from the new Width
            // and Height.
            if (PopupMenu.IsVisible)
            {
                RemovePopupMenu();
                ShowPopupMenu();
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        // First Time Add Button stuff
        if (FirstTimeCoachingManager.ShowPipemarkerAppFirstTimeAddButton && AddButtonImage.IsVisible && !MainLayout.Children.OfType<FirstTimeAddViewForNewPipemarker>().Any())
        {
            // If the add button has not been laid out yet (X or Y is 0 or less), a 5 ms timer
            // retries SetUpFirstTimeAddButtonView. That method returns true until the button has a
            // position.
            if (AddButtonImage.X <= 0 || AddButtonImage.Y <= 0)
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeAddButtonView);
            }
            else
            {
                SetUpFirstTimeAddButtonView();
            }
        }
        
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Redraw active structure shape icon
            OnArrowTapeOrPipemarkerRebuilt(this, _usPipemarkerViewModel.ActiveArrowOrPipemarker);
        }
    }

    #endregion Page Lifecycle

    #region Top App Bar actions
    
    /// <summary>
    /// Called before the page is about to go away, saves the file if one is open.
    /// </summary>
    /// <returns>A task operation indicating when the file has finished saving.</returns>
    private async Task OnClose()
    {
        // Cleared before any dialog opens, so auto-save cannot write while the user decides. Every
        // path that keeps the page open calls ResumeFileSaveTimer; only the paths that reach
        // ExitEditorPage leave it cleared.
        _continueFileSaveTimer = false;

        if (_usPipemarkerViewModel.FileSaveNeeded)
        {
            // A null preference keeps the page open.
            var saveSetting = await _saveFileHelper.GetSaveFileOnExitPreference();

            if (saveSetting.HasValue)
            {
                switch (saveSetting.GetValueOrDefault())
                {
                    case SaveSettingEnum.SaveSetting_Ask:
                        var result = await _saveFileHelper.AskToSaveFile();

                        if (result.HasValue)
                        {
                            switch(result.GetValueOrDefault())
                            {
                                // Discard skips saving and falls through to exit. For example, Ask
                                // followed by Save with SaveLabel returning false resumes the
                                // timer and stays on the page.
                                case SaveFileHelper.AskToSaveFileResult.Discard:
                                    break;
                                case SaveFileHelper.AskToSaveFileResult.Cancel:
                                    ResumeFileSaveTimer();
                                    return;
                                case SaveFileHelper.AskToSaveFileResult.Save:
                                    if (!await SaveLabel(true))
                                    {
                                        ResumeFileSaveTimer();
                                        return;
                                    }
                                    break;
                                default:
                                    ResumeFileSaveTimer();
                                    return;
                            }
                        }
                        else
                        {
                            ResumeFileSaveTimer();
                            return;
                        }
                        break;
                    case SaveSettingEnum.SaveSetting_Never:
                        break;
                    case SaveSettingEnum.SaveSetting_Always:
                        if (!await SaveLabel(true))
                        {
                            ResumeFileSaveTimer();
                            return;
                        }
                        break;
                    default:
                        ResumeFileSaveTimer();
                        return;
                }
            }
            else
            {
                ResumeFileSaveTimer();
                return;
            }
        }

        await ExitEditorPage();
    }
    
    #endregion Top App Bar actions
    
    #region Floating UI (popup menu and add button)
    
    /// <summary>
    /// Sets up the local events when the "Add a new pipemarker" button is tapped.
    /// </summary>
    /// <returns>A task operation indicating when the add new pipemarker button tasks are complete.</returns>
    private async Task OnNewPipemarker()
    {
        // Both events are subscribed because the content page can lead either to a pipemarker
        // (category, then diameter) or directly to an arrow tape.
        var pipeContentSelectionPage = new PipeContentSelectionPage(_usPipemarkerViewModel);
        pipeContentSelectionPage.PipeContentSelectedEvent += OnPipeContentSelected;
        pipeContentSelectionPage.ArrowTapeSelectedEvent += OnArrowTapeChemicalCategorySelected;
        
        await Common.CustomNavigation.PushAsync(pipeContentSelectionPage);
    }
    
    private async void OnPipeContentSelected(object sender, ChemicalCategoriesInfoModel e)
    {
        // The content page is popped before the diameter page is pushed, so the diameter page
        // takes its place on the stack.
        await Common.CustomNavigation.PopAsync();
        
        _chemicalCategoriesInfoModel = e;
        
        var pipeDiameterSelectionPage = new PipeDiameterSelectionPage(
            _usPipemarkerViewModel.GetSupportedPipemarkerSizes(AppSettings.SelectedPrinterInformation));
        pipeDiameterSelectionPage.PipeSizeSelectedEvent += OnPipeSizeSelected;
        
        await Common.CustomNavigation.PushAsync(pipeDiameterSelectionPage);
    }

    private async void OnPipeSizeSelected(object sender, PipemarkerSize pipeSize)
    {
        // A null size means nothing was chosen, so nothing is created.
        if (pipeSize != null)
        {
            await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            
            var newPipeInstanceModel =
                _usPipemarkerViewModel.CreateNewPipemarker(_chemicalCategoriesInfoModel, pipeSize);
            await PipemarkerList.AddNewPipemarkerOrArrowTape(newPipeInstanceModel, true);
            await ShowPipemarkerEditorPage();
            
            // After the editor is pushed the stack is list, diameter page, editor. Removing the
            // diameter page makes Back from the editor return to the list.
            Common.CustomNavigation.RemovePage(Common.CustomNavigation.NavigationStack.FirstOrDefault(page => page is PipeDiameterSelectionPage));
        }
    }

    private async void OnArrowTapeChemicalCategorySelected(object sender, ChemicalCategoriesInfoModelWithSupplyInfo e)
    {
        await Common.CustomNavigation.PopAsync();

        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

        try
        {
            _chemicalCategoriesInfoModel = e;

            var arrowTapeSizes =
                _usPipemarkerViewModel.GetSupportedArrowTapeSizes(AppSettings.SelectedPrinterInformation).ToList();

            // With no supply name, the widest size is chosen; for example, widths 1, 2 and 4 give
            // 4. Otherwise the first size with a related part named like the supply is chosen. If
            // nothing matches, the first size is used. If there are no sizes at all, the method
            // returns, and finally still hides the spinner.
            var arrowTapeSize = e.SupplyName == null
                ? arrowTapeSizes.FirstOrDefault(s =>
                    s.Width == arrowTapeSizes.Max(
                        tapeSize => tapeSize.Width))
                : arrowTapeSizes
                    .FirstOrDefault(s =>
                        s.RelatedParts.Any(rp => rp.PartName == e.SupplyName));

            if (arrowTapeSize == null)
            {
                if (arrowTapeSizes.Count == 0)
                    return;

                arrowTapeSize = arrowTapeSizes.First();
            }

            var newArrowTapePipeInstanceModel =
                _usPipemarkerViewModel.CreateNewArrowTape(_chemicalCategoriesInfoModel, arrowTapeSize);
            await PipemarkerList.AddNewPipemarkerOrArrowTape(newArrowTapePipeInstanceModel, true);
            await ShowPipemarkerEditorPage();
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when showing pipemarker editor page.");
        }
        finally
        {
            // Runs on every path, including the early return and a logged exception.
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }
    
    private async Task OnSaveLabelTapped()
    {
        // Closes the popup menu and its scrim before any save dialog appears.
        OnDismissFullPageDarkScrim();
        
        // True allows a filename prompt when the file still has its untitled name.
        if (await SaveLabel(true))
        {
            if (AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                    "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
            }
        }
    }
    
    private async Task OnSaveAsLabelTapped()
    {
        OnDismissFullPageDarkScrim();
        
        // Success clears the dirty flag and refreshes FileName because save-as may change the
        // name.
        if (await _saveFileHelper.SaveFileAs(LabelDesignFile.Instance.FileName))
        {
            _usPipemarkerViewModel.FileSaveNeeded = false;
            
            OnPropertyChanged(nameof(FileName));
            
            if (AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                    "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
            }
        }
    }
    
    private async Task OnRenameLabelTapped()
    {
        OnDismissFullPageDarkScrim();
        
        // Follows the same steps as save-as, and also logs a rename analytics event.
        if (await _saveFileHelper.RenameFile(LabelDesignFile.Instance.FileName))
        {
            _usPipemarkerViewModel.FileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));

            Common.Analytics?.LogEvent("Files", "File Renamed", "Renamed_Editor");

            if (AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "RenameFile_YourFileHasBeenRenamedTitle".Localize(),
                    "RenameFile_YourFileHasBeenRenamedMessage".Localize());
            }
        }
    }
    
    /// <summary>
    /// Saves the current pipemarker label to the file.
    /// </summary>
    /// <param name="promptForFilenameIfIsDefaultNewFilename">
    /// True to prompt for a filename if saving a file that is untitled. If false, 
    /// the file will be saved using an arbitrary name in the label design directory ignoring
    /// </param>
    /// <returns>True if the file was saved successfully, otherwise false.</returns>
    private async Task<bool> SaveLabel(bool promptForFilenameIfIsDefaultNewFilename)
    {
        // Manual saves pass true. Auto-save passes false so it never opens a filename prompt.
        var saveResult = await _saveFileHelper.SaveFile(
            LabelDesignFile.Instance.FileName,
            promptForFilenameIfIsDefaultNewFilename);
        
        // Only a successful save clears the dirty flag, so a failed auto-save is retried on the
        // next tick.
        if (saveResult)
        {
            _usPipemarkerViewModel.FileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));
        }

        return saveResult;
    }
    
    /// <summary>
    /// Saves the file to the desired destination.
    /// </summary>
    /// <param name="absoluteFilePath">The path to the file destination</param>
    /// <returns>True if the file was saved successfully, otherwise false.</returns>
    private async Task<bool> SaveInternal(string absoluteFilePath)
    {
        try
        {
            // The view model writes its state into the shared design file on the main thread
            // before that file is serialized.
            await DeviceHelper.RunOnMainThreadAsync(() =>
                _usPipemarkerViewModel.SaveToDesignFile(absoluteFilePath, 128d.DotsToInches()));

            // The file is serialized into memory first and then written through the local file
            // service.
            using var stream = new MemoryStream();
            LabelDesignFile.Instance.Save(stream, AppDefaults.AppType.UsPipemarker);
            // Rewinding to 0 makes the file service read from the start. Otherwise it would start
            // at the end and read nothing.
            stream.Position = 0;
            await Common.GetInstance<ILocalFileService>()
                .SaveFileAsync(absoluteFilePath, stream);
            
            // The path is recorded only after the write succeeds, so the share paths never point
            // at a file that was not written.
            _fullLocalFilePath = absoluteFilePath;

            return true;
        }
        catch (UnauthorizedAccessException e)
        {
            ProxyLogger.Instance.Error(GetType(), e, "An exception occurred while attempting to to save the label.");

            if (!_insufficientPermissionsMessageShown)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error occurred due to insufficient permissions.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InsufficientPermissions".Localize());
                _insufficientPermissionsMessageShown = true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Reporting the failure can itself throw. The empty catch keeps the result at false
            // instead of letting that exception escape.
            try
            {
                ProxyLogger.Instance.Error(GetType(), e, "An exception occurred while attempting to to save the label.");

                // The message is chosen by checking whether the current file name contains
                // characters the platform rejects in file names.
                if (LabelDesignFile.Instance.FileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                {
                    ProxyLogger.Instance.Error(GetType(), e, "Error occurred due to invalid characters.");
                    await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InvalidChars".Localize());
                }
                else
                {
                    ProxyLogger.Instance.Error(GetType(), e, "Error occurred due to an unknown error.");
                    await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSavedError_UnknownError".Localize());
                    AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Error", "Error saving file"));
                }
                
            }
            catch
            {
            }

            return false;
        }
    }

    #endregion Floating UI (popup menu and add button)

    #region Onboarding (First-Time-Add button)
    
    /// <summary>
    /// Sets up to display the "first time add button" if necessary.
    /// </summary>
    /// <returns>False to indicate to the timer not to continue</returns>
    private bool SetUpFirstTimeAddButtonView()
    {
        // Also serves as a dispatcher timer callback: returning true asks the timer to call again.
        var addButtonPosition = AddButtonImage.GetPositionRelativeToAncestor(MainLayout);

        if (addButtonPosition.X <= 0 || addButtonPosition.Y <= 0)
        {
            // Keep trying until the button is positioned
            return true;
        }
        
        // First, check if existing first time add view control is present and update it's location
        var firstTimeAddView = MainLayout.Children.OfType<FirstTimeAddViewForNewPipemarker>().FirstOrDefault();

        // After rotation the existing view is cleared and laid out around the button's new bounds,
        // instead of adding a second view.
        if (firstTimeAddView != null)
        {
            firstTimeAddView.ClearElements();
            firstTimeAddView.LayoutElements(new Rect(
                addButtonPosition.X,
                addButtonPosition.Y, 
                AddButtonImage.Width, 
                AddButtonImage.Height));
        }
        else
        {
            firstTimeAddView = new FirstTimeAddViewForNewPipemarker(
                new Rect(
                    addButtonPosition.X,
                    addButtonPosition.Y,
                    AddButtonImage.Width,
                    AddButtonImage.Height));
            firstTimeAddView.AddButtonTappedEvent += FirstTimeAddButtonTappedEvent;
        
            MainLayout.Children.Add(firstTimeAddView);
        }

        // Shows the scrim behind the halo. OnDismissFullPageDarkScrim does not hide it in this
        // state, because no popup menu is visible.
        FullPageDarkScrim.IsVisible = true;
        firstTimeAddView.TranslateBlueHalo();

        return false; // don't run the timer anymore
    }

    /// <summary>
    /// Hides the first-time add scrim, the first time view, and shows the add dialog box.
    /// </summary>
    private async void FirstTimeAddButtonTappedEvent(object sender, EventArgs evt)
    {
        // The first-time view is removed before the content selection page is pushed.
        HideFirstTimeAddView();
        await OnNewPipemarker();
    }

    /// <summary>
    /// Invoked when the first time add dialog box is dismissed.
    /// </summary>
    private void HideFirstTimeAddView()
    {
        // Clearing this setting stops OnAppearing from showing the first-time view again.
        FirstTimeCoachingManager.ShowPipemarkerAppFirstTimeAddButton = false;

        if (MainLayout.Children.OfType<FirstTimeAddViewForNewPipemarker>().Any())
        {
            FullPageDarkScrim.IsVisible = false;
            
            var firstTimeOpenAddView =
                MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeAddViewForNewPipemarker));
            MainLayout.Children.Remove(firstTimeOpenAddView);
        }
    }

    #endregion Onboarding (First-Time-Add button)
    
    #region Editor zoom actions
    
    /// <summary>
    /// Handler for the zoom out button tap.
    /// </summary>
    private void OnZoomOut()
    {
        // Halves the zoom but never goes below the minimum. For example, 1 becomes 0.5, then 0.25,
        // then stays at 0.25.
        PipemarkerList.ZoomFactor = Math.Max(_minimumZoomFactor, PipemarkerList.ZoomFactor * 0.5);
    }

    /// <summary>
    /// Handler for the zoom in button tap.
    /// </summary>
    private void OnZoomIn()
    {
        // Dividing by 0.5 doubles the zoom, capped at the maximum. For example, 1 becomes 2, then
        // 4; a value of 3 becomes 4 at once.
        PipemarkerList.ZoomFactor = Math.Min(_maximumZoomFactor, PipemarkerList.ZoomFactor / 0.5);
    }
    
    #endregion Editor zoom actions

    #region Helper methods
    
    /// <summary>
    /// Called every five seconds by the dispatcher. It saves only when there are unsaved changes
    /// and the helper flag is set. The save is started without awaiting, so the tick returns at
    /// once.
    /// </summary>
    private bool PerformFileSaveOnTimer()
    {
        if (_usPipemarkerViewModel.FileSaveNeeded && _saveFileHelper.UserHasBeenPromptedForNewDefaultFilename)
        {
            Task.Factory.StartNew(async () => await SaveLabel(false));
        }

        // Records whether this tick ends the timer, so ResumeFileSaveTimer knows whether a new one
        // must be started.
        _fileSaveTimerStopped = !_continueFileSaveTimer;
        return _continueFileSaveTimer;
    }

    private void ResumeFileSaveTimer()
    {
        _continueFileSaveTimer = true;

        // If no tick has run since the flag was cleared, the existing timer is still alive and
        // setting the flag keeps it going. If a tick already ended it, a new timer starts. When
        // auto-save was never enabled, this stays false, so no timer starts here.
        if (_fileSaveTimerStopped)
        {
            _fileSaveTimerStopped = false;
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }
    }

    /// <summary>
    /// Exits the current editor page and cleans up resources. This method finalizes any pending changes
    /// and releases the associated label design file before closing the page.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task ExitEditorPage()
    {
        // The view model is cleaned up before the shared design file is reset, and both happen
        // before the page is popped. The image cache is cleared after the pop. The auto-save timer
        // ends at its next tick, even if another close that stayed on the page resumed it.
        _continueFileSaveTimer = false;
        PipemarkerList.PipemarkerViewModel?.Cleanup();
        LabelDesignFile.Instance.Reset();
        
        await Common.CustomNavigation.PopAsync();

        // The image cache is shared through the container and is emptied only after the page has
        // been popped.
        var imageCache = CymeNia.Common.DI.Container.GetInstance<CymeNia.UDF.IImageCache<CymeNia.UDF.IBitmapImage>>();
        imageCache.Clear();
    }

    private async void PipemarkerList_PreviewTappedEvent(object sender, Guid pipemarkerInstanceModelId)
    {
        // The spinner is shown here, and ShowPipemarkerEditorPage shows it again.
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
        await OnPipemarkerPreviewTapped(pipemarkerInstanceModelId);
    }

    private async Task OnPipemarkerPreviewTapped(Guid pipemarkerInstanceModelId)
    {
        // The active item is set before the editor page is built from the same view model.
        _usPipemarkerViewModel.SetActivePipemarker(pipemarkerInstanceModelId);
        await ShowPipemarkerEditorPage();
    }

    private async Task ShowPipemarkerEditorPage()
    {
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

        var pipemarkerEditorPage = new PipemarkerEditorPage(_usPipemarkerViewModel);
        // A fresh editor page is built for every visit. A deletion made in the editor is mirrored
        // by removing the item from this page's list.
        pipemarkerEditorPage.PipemarkerDeletedEvent += (sender, pipeInstanceModel) =>
            PipemarkerList.DeletePipemarker(pipeInstanceModel);

        await Common.CustomNavigation.PushAsync(pipemarkerEditorPage);
    }
    
    private void OnArrowTapeOrPipemarkerRebuilt(object sender, ArrowAndPipeInstanceModelBase arrowTapeOrPipeInstanceModel)
    {
        PipemarkerList.OnArrowTapeOrPipemarkerRebuilt(arrowTapeOrPipeInstanceModel);
    }
    
    private void LogOpenFileAnalytics(string filePath, OpenFromLocation openFromLocation, IFileService fileService)
    {
        // For example, a local file "a.bws" opened from email logs the event "Opened From Email"
        // with the value "Type: .bws, Source: Email, Mobile Created = True" when the file was
        // created on mobile. Cloud services are checked first. Any other source leaves both
        // strings empty but still logs.
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            var eventName = string.Empty;
            var value = string.Empty;
            var isElmCreatedFile = LabelDesignFile.Instance.IsElmCreatedFile;
            var extension = Path.GetExtension(filePath).ToLower();

            if (fileService is ICloudFileService)
            {
                eventName = $"Opened from {fileService.StorageProvider}";
                value = $"Type: {extension}, Source: {fileService.StorageProvider}, Mobile Created = {isElmCreatedFile}";
            }
            else if (fileService is ILocalFileService)
            {
                switch (openFromLocation)
                {
                    case OpenFromLocation.FromEmail:
                        eventName = "Opened From Email";
                        value = $"Type: {extension}, Source: Email, Mobile Created = {isElmCreatedFile}";
                        break;
                    case OpenFromLocation.FromRecent:
                        eventName = "Opened From Recent";
                        value = $"Type: {extension}, Source: Recent, Mobile Created = {isElmCreatedFile}";
                        break;
                    case OpenFromLocation.Local:
                        eventName = "Opened From Local";
                        value = $"Type: {extension}, Source: Local, Mobile Created = {isElmCreatedFile}";
                        break;
                }
            }

            Common.Analytics?.LogEvent("Files", $"{eventName}", $"{value}");
        });
    }

    #endregion Helper methods
    
    #region Popup Menu

    private void ShowPopupMenu()
    {
        FullPageDarkScrim.IsVisible = true;
        
        // The view model is rebuilt on every opening so it shows the current FileName. Setup is
        // disabled on this page; save and share are enabled.
        var viewModel = new EditorPagePopupMenuViewModel
        {
            FileName = FileName,
            
            CanSetupLabel = false,
            CanSaveLabel = true,
            CanShareLabel = true,

            SaveFileCommand = SaveFileCommand,
            SaveFileAsCommand = SaveFileAsCommand,
            ShareLabelCommand = ShareLabelCommand,
            RenameFileCommand = RenameCommand
        };

        PopupMenu.IsVisible = true;

        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            PopupMenu.Content = new EditorPagePopupMenuPhone(viewModel);
            // On phones, X and Y are proportional (0.95 and 0.03 of the page), the width is a
            // fixed 200 and the height is automatic.
            AbsoluteLayout.SetLayoutBounds(PopupMenu,
                new Rect(0.95, 0.03, 200, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(PopupMenu, (AbsoluteLayoutFlags.YProportional |
                                                      AbsoluteLayoutFlags.XProportional));
        }
        else
        {
            PopupMenu.Content = new EditorPagePopupMenuTablet(viewModel);
            AbsoluteLayout.SetLayoutFlags(PopupMenu, (AbsoluteLayoutFlags.XProportional |
                                                      AbsoluteLayoutFlags.HeightProportional));
            // On tablets, X = 1 puts the menu at the right edge, Y is a fixed 48, and the height
            // is proportional (full page). The width is a third in landscape and half in portrait;
            // for example, a 1200 × 800 page gives 400.
            AbsoluteLayout.SetLayoutBounds(PopupMenu,
                Width > Height
                    ? new Rect(1, 48, Width * 0.33, 1)
                    : new Rect(1, 48, Width * 0.50, 1));
        }
    }

    private void RemovePopupMenu()
    {
        // Returns early when there is no content, so IsVisible is left as it is.
        if (PopupMenu.Content == null)
            return;

        PopupMenu.IsVisible = false;
        PopupMenu.Content = null;
    }
    
    private void OnDismissFullPageDarkScrim()
    {
        // The scrim is hidden only together with an open popup menu.
        if (PopupMenu.IsVisible)
        {
            RemovePopupMenu();
            FullPageDarkScrim.IsVisible = false;
        }
    }
    
    private async Task OnShareLabelTapped(Label labelView)
    {
        OnDismissFullPageDarkScrim();
        
        var labelSaveSetting = AppSettings.LabelSaveSetting;
        // The user is asked to save first when the setting is Never; or when there are unsaved
        // changes and the setting is not Always; or when no saved path exists and the setting is
        // not Always. Accepting saves (with a name prompt if needed) and shares only if the save
        // succeeds.
        if (labelSaveSetting == SaveSettingEnum.SaveSetting_Never || (_usPipemarkerViewModel.FileSaveNeeded && labelSaveSetting != SaveSettingEnum.SaveSetting_Always)
            || (string.IsNullOrEmpty(_fullLocalFilePath) && labelSaveSetting != SaveSettingEnum.SaveSetting_Always))
        {
            await Common.CustomNavigation.OpenPopupMessage(
                "SaveToShareTitle".Localize(),
                "SaveToShareText".Localize(),
                "SAVE".Localize(),
                "CANCEL".Localize(),
                showCancelButton: true,
                acceptAction: async () =>
                {
                    if (await SaveLabel(true))
                    {
                        await Common.ShareFile(_fullLocalFilePath, labelView);
                    }
                });
        }
        else
        {
            var saveFileBeforeShare = true;

            // With Always, a dirty or never-saved file is saved first and shared only if that
            // works. For example, Ask with a clean file that was already saved skips both branches
            // and shares the existing file.
            if (labelSaveSetting == SaveSettingEnum.SaveSetting_Always)
            {
                if (_usPipemarkerViewModel.FileSaveNeeded || string.IsNullOrEmpty(_fullLocalFilePath))
                {
                    saveFileBeforeShare = await SaveLabel(true);
                }
            }

            if (saveFileBeforeShare)
            {
                await Common.ShareFile(_fullLocalFilePath, labelView);
            }
        }
    }

    #endregion Popup Menu
}

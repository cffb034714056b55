/*
 * Sets up the editor page's behaviour for leaving the page, choosing templates, printing, showing
 * printer status and placing new shapes. OnClose and ElmLiteCheckForSave both stop the autosave
 * timer through _continueFileSaveTimer before they check save settings, and their cancel and
 * failed-save paths call ResumeFileSaveTimer. ElmLiteCheckForSave reports a cancel only through
 * _cancelToExit, which OnApplyTemplateCommand reads before it pushes a container-resolved template
 * picker. The picker's handlers are attached on the way in, and ReleaseTemplatesPage detaches two
 * of them after a choice is handled. OnPrintButtonTapped guards printing with a flag and a
 * monitor, and connects a printer first when CanPrint is false.
 */
using System.ComponentModel;
using CloudFileProvider.ServiceProxy;
using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.Helpers;
using BelneNor.Models;
using PE.LabelEditor.Mobile.Enums;
using System.Drawing;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using BelneNor.PartialViews;
using Microsoft.Maui.Storage;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.Fonts;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printing;
using CymeNia.UDF;
using System.Linq;
using System.Security.Cryptography;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        #region Member Functions

        /// <summary>
        /// Logs the open file event in our analytics provider.
        /// </summary>
        private void LogOpenFileAnalytics(string filePath, OpenFromLocation openFromLocation)
        {
            // The whole event-building body is handed to TryLogAnalytics as a delegate, so that
            // helper decides whether and when it runs.
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                // Both strings stay empty when the file service is neither cloud nor local, or
                // when openFromLocation matches none of the local cases (TemplatesPage, for
                // example), and the event below is then still logged with empty labels.
                var openSource = string.Empty;
                var openDetails = string.Empty;

                var mobileCreated = LabelDesignFile.Instance.IsElmCreatedFile;
                // GetExtension keeps the leading dot, and ToLower makes upper-case extensions map
                // to the same family and appear lower-case in the logged details.
                var extension = Path.GetExtension(filePath).ToLower();
                var fileType = extension.FileExtensionToFileTypeFamily();

                //open from cloud location
                if (FileService is ICloudFileService)
                {
                    // Each source branch splits the same way: templates log Prompt-At-Print,
                    // LabelOrTemplate files log the mobile-created flag, and other families log
                    // only type and source.
                    if (fileType == FileTypeFamilies.Template)
                    {
                        openSource = "Template from " + FileService.StorageProvider;
                        openDetails = $"Type: {extension}, Source: {FileService.StorageProvider}, Prompt-At-Print: {LabelDesignFile.Instance.IsPromptAtPrint()}";
                    }
                    else
                    {
                        // For cloud opens, the storage provider name fills the source in both the
                        // label and the details.
                        openSource = "Opened from " + FileService.StorageProvider;

                        if (fileType is FileTypeFamilies.LabelOrTemplate)
                            openDetails = $"Type: {extension}, Source: {FileService.StorageProvider}, Mobile Created = {mobileCreated}";
                        else
                            openDetails = $"Type: {extension}, Source: {FileService.StorageProvider}";
                    }
                }
                //open from local location
                else if (FileService is ILocalFileService)
                {
                    //open from email
                    if (openFromLocation == OpenFromLocation.FromEmail)
                    {
                        // Same three-way split as the cloud branch, with the source fixed to
                        // Email.
                        if (fileType == FileTypeFamilies.Template)
                        {
                            openSource = "Template From Email";
                            openDetails = $"Type: {extension}, Source: Email, Prompt-At-Print: {LabelDesignFile.Instance.IsPromptAtPrint()}";
                        }
                        else
                        {
                            openSource = "Opened From Email";
                            if (fileType is FileTypeFamilies.LabelOrTemplate)
                                openDetails = $"Type: {extension}, Source: Email, Mobile Created = {mobileCreated}";
                            else
                                openDetails = $"Type: {extension}, Source: Email";
                        }
                    }
                    //open from recent
                    else if (openFromLocation == OpenFromLocation.FromRecent)
                    {
                        // Same split, with the source fixed to Recent.
                        if (fileType == FileTypeFamilies.Template)
                        {
                            openSource = "Template From Recent";
                            openDetails = $"Type: {extension}, Source: Recent, Prompt-At-Print: {LabelDesignFile.Instance.IsPromptAtPrint()}";
                        }
                        else
                        {
                            openSource = "Opened From Recent";
                            if (fileType is FileTypeFamilies.LabelOrTemplate)
                                openDetails = $"Type: {extension}, Source: Recent, Mobile Created = {mobileCreated}";
                            else
                                openDetails = $"Type: {extension}, Source: Recent";
                        }
                    }
                    //open from local file
                    else if (openFromLocation == OpenFromLocation.Local)
                    {
                        // Same split, with the source fixed to Local.
                        if (fileType == FileTypeFamilies.Template)
                        {
                            openSource = "Template From Local";
                            openDetails = $"Type: {extension}, Source: Local, Prompt-At-Print: {LabelDesignFile.Instance.IsPromptAtPrint()}";
                        }
                        else
                        {
                            openSource = "Opened From Local";
                            if (fileType is FileTypeFamilies.LabelOrTemplate)
                                openDetails = $"Type: {extension}, Source: Local, Mobile Created = {mobileCreated}";
                            else
                                openDetails = $"Type: {extension}, Source: Local";
                        }
                    }
                }

                // Sent once per call after the branching above, whatever the branches produced.
                Common.Analytics?.LogEvent("Files",
                                           openSource,
                                           openDetails);

                
                // Picture Placeholder Check
                var nonContainerEntities = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities();
                // One Image Placeholder event is logged for each placeholder polyline, so a label
                // with three placeholders sends three identical events; only the first side's
                // non-container entities are checked.
                foreach (var entity in nonContainerEntities.OfType<PolyPolyLineEntity>())
                {
                    if (entity.IsPlaceholder())
                    {
                        Common.Analytics?.LogEvent("Editing", "Image Placeholder", "Image Placeholder Present");
                    }
                }

                // Picklist Placeholder Check
                foreach (var entity in nonContainerEntities)
                {
                    // One event is logged for each entity with a pick list, across all
                    // non-container entities and not only polylines.
                    if (entity.HasPickList())
                    {
                        Common.Analytics?.LogEvent("Editing", "Picklist Placeholder", "Picklist Placeholder Present");
                    }
                }
            });
        }

        /// <summary>
        /// Persists the wiremark toggle to the app defaults and then recomputes the open file's
        /// trailer flag from the saved state.
        /// </summary>
        public void ObjectPropertyView_WiremarkerToggledEvent(object sender, bool e)
        {
            CurrentSettingsModel.IsWiremarkMode = e;

            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

            // The flag is recomputed in full rather than only set. Example: with the key false and
            // wiremark on, portrait gives true, but landscape gives false, and turning wiremark
            // off clears it unless DontPrintTrailerKey holds.
            LabelDesignFile.Instance.PartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey || (CurrentSettingsModel.IsWiremarkMode &&
                CurrentSettingsModel.Orientation == LabelOutputOrientation.Portrait);
        }


        /// <summary>
        /// Call this when we want to leave the editor page.
        /// </summary>
        public async Task OnClose()
        {
            // deselect everything
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.DeselectAllShapes();

            // Awaited before any branch, so open popups are gone before a template warning or save
            // prompt is shown.
            await ClosePopups();
            // warn user only on template but not 
            if (LabelDesignFile.Instance.IsTemplate && AppSettings.ShowTemplateWarning)
            {
                // Templates with the warning on never reach the save logic. The primary button
                // passes this same view model to OnCloseTemplateConfirmed, which handles the
                // close, and the secondary button only closes the popup and leaves the editor
                // open.
                var vm = new BasicPopupViewModel();
                // With continueOnCapturedContext false, the work after the await does not have to
                // resume on the UI context, and exceptions go to the onException logger instead of
                // reaching the caller.
                vm.PrimaryButtonCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(
                    execute: async ()
                    =>
                    {
                        await OnCloseTemplateConfirmed(vm);
                    },
                    continueOnCapturedContext: false,
                    onException: (ex) =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, $"Error when tapping to close the template.");
                    });
                vm.SecondaryButtonCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(
                    execute: async ()
                    =>
                    {

                        await Common.CustomNavigation.ClosePopupAsync();
                    },
                    continueOnCapturedContext: false,
                    onException: (ex) =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, $"Error when tapping to close the template.");
                    });
                var closeTemplateView = new CloseTemplateView(vm);

                // MAUI's Thickness order is left, top, right, bottom, so the popup gets 25 at the
                // sides, 100 at the top and 50 at the bottom.
                await Common.CustomNavigation.OpenPopup(closeTemplateView, new Microsoft.Maui.Thickness(25, 100, 25, 50));
            }
            else if (_fileSaveNeeded && !IsReadOnly && !LabelDesignFile.Instance.IsTemplate)
            {
                // Used to ensure the current file save timer doesn't occur
                // while we are double checking on if we need to save before
                // leaving.
                _continueFileSaveTimer = false;

                // A null preference skips both saving and exiting, so the page stays open and the
                // autosave timer resumes.
                var saveOnExitPreference = await _saveFileHelper.GetSaveFileOnExitPreference();

                if (saveOnExitPreference != null)
                {
                    switch (saveOnExitPreference)
                    {
                        // Never skips saving and falls through to ExitEditorPage after the switch.
                        case SaveSettingEnum.SaveSetting_Never:
                            // Proceed with exiting.
                            break;

                        // Only a successful save breaks out to the exit; a failed save restarts
                        // autosave and keeps the page open.
                        case SaveSettingEnum.SaveSetting_Always:
                            var fileResult = await SaveLabel(true);

                            if (fileResult)
                            {
                                break;
                            }

                            ResumeFileSaveTimer();
                            return;

                        case SaveSettingEnum.SaveSetting_Ask:
                            // The answer comes from a save prompt; a null result is handled like
                            // Cancel in the else branch.
                            var result = await _saveFileHelper.AskToSaveFile();

                            if (result is not null)
                            {
                                switch (result)
                                {
                                    case SaveFileHelper.AskToSaveFileResult.Discard:
                                        // Proceed with exiting.
                                        break;

                                    // Cancel keeps the editor open and lets autosave carry on.
                                    case SaveFileHelper.AskToSaveFileResult.Cancel:
                                        ResumeFileSaveTimer();
                                        return;

                                    case SaveFileHelper.AskToSaveFileResult.Save:
                                        // Save goes through the same SaveLabel(true) call as the
                                        // Always setting, with the same failure handling.
                                        var saveResult = await SaveLabel(true);

                                        if (saveResult)
                                        {
                                            break;
                                        }

                                        ResumeFileSaveTimer();
                                        return;

                                    // Any answer not listed above leaves the page open.
                                    default:
                                        return;
                                }
                            }
                            else
                            {
                                ResumeFileSaveTimer();
                                return;
                            }

                            // Reached after Discard or a successful Save, and leads to
                            // ExitEditorPage.
                            break;

                        // A preference value not handled above leaves the page open.
                        default:
                            return;
                    }

                    // Reached only after Never, a successful save, or a Discard answer.
                    await ExitEditorPage();
                }
                else
                {
                    // Restarts autosave when no preference came back, as the page stays open.
                    ResumeFileSaveTimer();
                }
            }
            else
            {
                // Files with no pending changes, read-only files and templates with the warning
                // off all exit straight away without a save prompt.
                await ExitEditorPage();
            }
        }

        /// <summary>
        /// Runs the save-before-leaving check for OnApplyTemplateCommand. It reads
        /// AppSettings.LabelSaveSetting directly rather than the exit preference used by OnClose,
        /// does not call ExitEditorPage itself, and tells the caller to stop only through
        /// _cancelToExit.
        /// </summary>
        async Task ElmLiteCheckForSave()
        {
            // Clearing here covers the no-changes path, where the block below is skipped and the
            // caller must still read false.
            _cancelToExit = false;

            //User has the option to save on exit, so check for needed save
            if (_fileSaveNeeded)
            {
                // _cancelToExit is reset on every check, so a cancel from an
                // earlier run does not block this one.
                _continueFileSaveTimer = false;
                _cancelToExit = false;

                switch (AppSettings.LabelSaveSetting)
                {
                    case Enumeration.SaveSettingEnum.SaveSetting_Never:
                        //does not want to save
                        break;

                    case Enumeration.SaveSettingEnum.SaveSetting_Always:
                        //Always needs to save, do it
                        if (await SaveLabel(true))
                        {
                            break;
                        }

                        // A failed save restarts autosave but leaves _cancelToExit false, so the
                        // caller still opens the template picker.
                        ResumeFileSaveTimer();
                        return;

                    case Enumeration.SaveSettingEnum.SaveSetting_Ask:
                        //Need need to ask if they want to save
                        //pop up save modal
                        var result = await _saveFileHelper.AskToSaveFile();

                        // A dismissed dialog is not a cancel here: it breaks out with
                        // _cancelToExit false and the caller carries on.
                        if (result is null)
                        {
                            break;
                        }

                        switch (result)
                        {
                            case SaveFileHelper.AskToSaveFileResult.Discard:
                                // Proceed with exiting.
                                break;

                            case SaveFileHelper.AskToSaveFileResult.Cancel:
                                // The only path that sets the flag, which makes
                                // OnApplyTemplateCommand return before showing the picker.
                                _cancelToExit = true;
                                ResumeFileSaveTimer();
                                return;

                            case SaveFileHelper.AskToSaveFileResult.Save:
                                // Labels flagged IsELmLiteLabel go through the save-as flow
                                // instead of SaveLabel, and the method returns straight after
                                // without resuming the timer or setting _cancelToExit.
                                if (LabelDesignFile.Instance.IsELmLiteLabel)
                                {
                                    await OnSaveAsLabelTapped();
                                    return;
                                }
                                else if (!await SaveLabel(true))
                                {
                                    // For other labels a failed save only restarts autosave;
                                    // _cancelToExit stays false, so the caller still proceeds.
                                    ResumeFileSaveTimer();
                                }

                                break;

                            default:
                                break;
                        }
                        break;
                }
            }
        }


        public void OnBorderSelectedEvent(object sender, FrameTypes? frame)
        {
            // A null frame means no border was chosen, and it is passed on as removeFrame so the
            // label is rebuilt without one.
            bool removeFrame = !frame.HasValue;           

            // Call CreateNewLabelAndScaleExistingObjects on continuous labels
            // because we want to ensure that the settings for frameWidth and
            // the printable content zones are correct.
            CreateNewLabelAndScaleExistingObjects(CurrentSettingsModel, frame,
                EditorControl.EditorSurfaceInstance.FrameWidth,
                true, 
                true, 
                false, 
                CurrentSettingsModel.RibbonColor,
                removeFrame);

            // Ensure the contents zone is properly sized
            EditorControl.EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();
        }

        /// <summary>
        /// Pairs with OnDoneUpdatingRelatedEntities: the spinner shown here stays up until that
        /// handler hides it.
        /// </summary>
        private async Task OnEditorSurfaceUpdateRelatedEntities(object sender, EventArgs e)
        {
            await ShowSpinner("Spinner_Loading");
        }

        private async Task OnDoneUpdatingRelatedEntities(object sender, EventArgs e)
        {
            await HideSpinner();
        }

        /// <summary>
        /// Set for the length of one print tap. Monitor locks are re-entrant for the thread that
        /// holds them, so the lock alone would not turn away a second tap handled on the same
        /// thread while the first is still awaiting.
        /// </summary>
        private bool _printTapInProgress;

        private async Task OnPrintButtonTapped()
        {
            // A disabled button ends the tap before either guard is touched.
            if (EnablePrintButton == false)
                return;

            // A tap that finds the flag set or the lock held elsewhere is dropped silently, not
            // queued.
            if (!_printTapInProgress && Monitor.TryEnter(SingleUiPropertyLockObject))
            {
                _printTapInProgress = true;
                try
                {
                    if (CanPrint)
                    {
                        // When a printer is already usable, printing starts without the connecting
                        // spinner.
                        OnPrint();
                    }
                    else
                    {
                        await ShowSpinner("Connecting_Toast");

                        // No printer is named, so the selected one is connected; a failure is
                        // shown to the user.
                        var printerConnected = await PrinterConnectionHelper.ConnectToPrinter(null);

                        // CanPrint and the two button-state properties are raised after the
                        // connect attempt, so bindings read them again whatever the outcome.
                        OnPropertyChanged(nameof(CanPrint));
                        OnPropertyChanged(nameof(ShowPrintEnabled));
                        OnPropertyChanged(nameof(ShowPrintDisabled));

                        // The spinner is hidden before either printing or showing the failure
                        // popup.
                        await HideSpinner();

                        if (printerConnected)
                            OnPrint();
                        else
                            await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_NoLongerAvailable".Localize(), "PrinterStatus_CannotConnect".Localize());
                    }
                }
                finally
                {
                    // The finally block clears both guards even if connecting or printing throws,
                    // so later taps are not blocked.
                    _printTapInProgress = false;
                    Monitor.Exit(SingleUiPropertyLockObject);
                }
            }
        }

        private async Task OnApplyTemplateCommand()
        {
            await ElmLiteCheckForSave();
            // Only a Cancel in the save prompt stops the picker from opening; failed saves and
            // dismissed dialogs still continue.
            if (_cancelToExit)
                return;

            HideThumbnailRibbonFooter();

            var categoryPage = DI.Container.GetInstance<TemplateCategoryBasePage>();
            // Handlers are attached before LoadTemplateCategories, so a completion raised during
            // loading is caught; ReleaseTemplatesPage later detaches the two selection handlers
            // but not LoadTemplatesCompleted.
            categoryPage.TemplateSelectedEvent += OnTemplateSelected;
            categoryPage.BlankTemplateSelectedEvent += OnBlankTemplateSelected;
            categoryPage.LoadTemplatesCompleted += OnLoadTemplatesCompleted;

            // Categories are loaded for the current settings model before the page is pushed onto
            // navigation.
            categoryPage.LoadTemplateCategories(CurrentSettingsModel);

            await Common.CustomNavigation.PushAsync(categoryPage);
        }

        private async void OnLoadTemplatesCompleted(object sender, EventArgs e)
        {
            // When the picker finishes loading, a label is built from the Custom app-type
            // defaults; being async void, this handler's exceptions are not seen by the event
            // raiser.
            await CreateNewLabel(AppSettings.GetAppDefaultSettings(AppDefaults.AppType.Custom));
        }

        private async void OnTemplateSelected(object sender, LabelDesignFile labelDesignFile)
        {
            // A chosen template is loaded only when its part name matches a part in the parts
            // database, so an empty database always takes the else branch, which does not load
            // labelDesignFile and rescales the existing objects instead.
            var printerTemplates = Common.GetPartsDb().Parts.Any(part => labelDesignFile.PartInfo.Name == part.Name);
            
            if (printerTemplates)
            {
                await LoadFile(labelDesignFile, labelDesignFile.FileName, OpenFromLocation.TemplatesPage);
            }
            else
            {
                ElmLiteScaleExistingObjects();
            }

            // Called after LoadFile has finished or the rescale has run, so the picker is closed
            // only once the choice has been applied.
            ReleaseTemplatesPage();
        }

        private async void OnBlankTemplateSelected(object sender, EventArgs e)
        {
            //Create blank label of default printer
            await CreateNewLabel(AppSettings.GetAppDefaultSettings(AppDefaults.AppType.Custom));

            // Releases the picker once the blank label exists, just as the template path does.
            ReleaseTemplatesPage();
        }

        /// <summary>
        /// Being async void, callers cannot await the pop, so code after a call to it runs before
        /// navigation finishes.
        /// </summary>
        private async void ReleaseTemplatesPage()
        {
            // Resolved from the container again rather than taken from sender; the handlers come
            // off the pushed page only if the container returns that same instance.
            var categoryPage = DI.Container.GetInstance<TemplateCategoryBasePage>();
            categoryPage.TemplateSelectedEvent -= OnTemplateSelected;
            categoryPage.BlankTemplateSelectedEvent -= OnBlankTemplateSelected;

            await Common.CustomNavigation.PopAsync();
        }

        private async Task ExpandPrinterStatusView()
        {
            try
            {
                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

                // Other slide views are hidden first so that only the status panel slides in over
                // the scrim.
                await HideAllSlideViews();

                // printer errors have an inherent fit to view setting, so fit to app view on show / hide
                OnZoomToFit();

                // Resets visibility so the panel starts hidden before it is moved off-screen and
                // shown.
                CollapsePrinterStatusView();

                // Position this at the top of the editor page
                MainLayout.RaiseChild(_printerStatusView);

                // Offsetting by the full layout width places the panel just past the right edge,
                // and the TranslateTo call below slides it to zero over 250 ms.
                _printerStatusView.TranslationX = MainLayout.Width;

                // showing the cut options, the view will only look back for available options upon childbindingcontext change or call to available cut option update
                _printerStatusView.UpdateAvailableCutOptions();

                FullPageDarkScrim.IsVisible = true;
                _printerStatusView.IsVisible = true;

                await _printerStatusView.TranslateTo(0, 0, 250);

                Helpers.AnalyticsHelper.TryLogAnalytics(() =>
                                                                {
                                                                    // Logs only when a raw severity is present, with the
                                                                    // label "Printer " plus the severity and details of
                                                                    // the form "severity: title".
                                                                    if (string.IsNullOrEmpty(_printerStatusView.ViewModel?.PrinterStatusDetails.RawSeverity) == false)
                                                                    {
                                                                        Common.Analytics?.LogEvent("Printer_Error", "Printer " + _printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity, _printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity + ": " + _printerStatusView.ViewModel.PrinterStatusDetails.MessageTitle);
                                                                    }
                                                                });

                // A disconnected printer starts the view's reconnect command right after the
                // slide-in.
                if (_printerStatusView?.ViewModel?.PrinterStatusDetails?.CurrentStatus == Models.PrinterStatusDetailsModel.PrinterStatus.Disconnected)
                {
                    _printerStatusView.ReconnectPrinterTappedCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                // A failure at any step is logged, and the panel and scrim are left as that step
                // left them.
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while attempting to layout printer status view.");
            }
        }

        private void CollapsePrinterStatusView()
        {
            // Only hides the panel; TranslationX is left as it is and is set again on the next
            // expand.
            _printerStatusView.IsVisible = false;
            FullPageDarkScrim.IsVisible = false;
        }

        #region CreateNewShape
        /// <summary>
        /// For new shapes, determines the bounds they should start at.
        /// </summary>
        /// <returns>Bounds for new shape.</returns>
        public RectangleF GetDefaultBoundsForNewShape()
        {
            RectangleF bounds;

            try
            {
                var editorSurface = EditorControlInstance.EditorSurfaceInstance;

                // First throws when the label has no printable zone, which lands in the catch and
                // returns the fallback square.
                var printableZone = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Zones.First(z => z.Type == CymeNia.LabelPartsDB.ZoneType.Printable);
                
                // The zone is refreshed from part info when it has no zone info, and from its own
                // zone info otherwise, so its inch bounds match the current part before they are
                // read.
                if (printableZone.LabelZoneInfo == null)
                {
                    // Set the printable zone's dimension/info
                    printableZone.UpdateFromPartInfo(EditorControlInstance.EditorSurfaceInstance.PartInfo);
                }
                else
                {
                    printableZone.UpdateFromLabelZoneInfo(printableZone.LabelZoneInfo, EditorControlInstance.EditorSurfaceInstance.PartInfo, false);
                }

                // Entities come from the active region at the selected label index; an
                // out-of-range index throws into the fallback.
                var activeLabel = editorSurface.ActiveRegion.LabelContents[editorSurface.CurrentSelectedLabelNumber];
                // Only the first frame entity found is used to adjust the bounds.
                var frame = activeLabel.LabelEntities.FirstOrDefault(e => e.IsFrame());

                if(CurrentSettingsModel.FitToContent)
                {
                    // Counts all entities, then drops the frame. Example: a frame plus two shapes
                    // gives 3 − 1 = 2, so x starts at the zone width; a frame alone gives 0. The
                    // resulting bounds are a square whose side is the zone height.
                    var nonFrameEntities = activeLabel.LabelEntities.Count;

                    if (frame != null)
                    {
                        nonFrameEntities--;
                    }

                    // We really don't have to worry about the X and Y position because GetDefaultBoundsForNewShape() calls
                    // RectangleExtensions.DeflateEntityBounds() at the end of the function.
                    bounds = new RectangleF(
                        x: nonFrameEntities != 0 ? printableZone.BoundsRectInInches.Width : 0,
                        y: printableZone.BoundsRectInInches.Y,
                        width: printableZone.BoundsRectInInches.Height,
                        height: printableZone.BoundsRectInInches.Height);

                    // Inflate moves each side by the amount, so total size changes by twice it.
                    // Example: a zone 2.0 in wide with a 2.2 in frame gives +0.2 per side, 0.4 in
                    // wider.
                    if (frame != null)
                    {
                        // Create a bounds rect copy of the printableZone and inflate the rect by the difference that the frame border options
                        // may provide us.
                        bounds.Inflate((float)frame.Width - printableZone.BoundsRectInInches.Width, (float)frame.Height - printableZone.BoundsRectInInches.Height);

                        // Work custom here for ELM Lite, because if we are inflating a matching border size to mark off the frame, entities take up
                        // most of the fit to retain space.
                        if (Common.IsELMLite)
                        {
                            // Converts the frame width from points through dots to inches, and
                            // half of it is then taken off each side.
                            var borderWidth = EditorControlInstance.EditorSurfaceInstance.FrameWidth.PointsToDots().DotsToInches();
                            var shrinkWidth = -1 * (borderWidth / 2);
                            
                            // Example: a 0.1 in border gives shrinkWidth −0.05, so width and
                            // height each shrink by 0.1 in.
                            bounds.Inflate((float)shrinkWidth, (float)shrinkWidth);
                        }
                    }
                }
                else
                {
                    // Create a bounds rect copy of the printableZone and inflate the rect by the difference that the frame border options
                    // may provide us.
                    bounds = printableZone.BoundsRectInInches;

                    // RectangleF is a struct, so inflating bounds leaves the zone's
                    // BoundsRectInInches unchanged.
                    if (frame != null)
                    {
                        bounds.Inflate((float)frame.Width - printableZone.BoundsRectInInches.Width, (float)frame.Height - printableZone.BoundsRectInInches.Height);
                    }
                }

                // Applied on both branches; the fallback set in the catch skips it.
                bounds = bounds.DeflateEntityBounds();

            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error determining default bounds for new shape.");

                // The fallback is a 1 by 1 inch square at the origin, so a new shape still gets
                // usable bounds after an error.
                bounds = new RectangleF(0, 0, 1, 1);
            }

            return bounds;
        }


        #endregion
        #endregion

    }
}

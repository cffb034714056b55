using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.UI;
using CloudFileProvider.UI.Mobile;
using BelneNor.BaseClasses;
using BelneNor.Constants;
using BelneNor.Controls;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.Pages.SetupPages;
using BelneNor.Resources;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PE.LabelProperties;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.Printing;
using PE.PrinterServices;
using PE.UDF;
using CymeNia.UDF;
using CymeNia.Logging;
using System.Diagnostics.CodeAnalysis;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CommunityToolkit.Maui.Alerts;
using System.Runtime.InteropServices;
using AppDefaults = BelneNor.Models.AppDefaults;
#if ANDROID
#endif
#if IOS || MACCATALYST
using BelneNor.Services;
#endif

namespace BelneNor.Pages
{
	public partial class EditorPage
	{

        #region Private Methods

        /// <summary>
        /// Takes in an updated settings label views and updates the thumbnail in the file if it is modified but not saved, and the exit button is clicked.
        /// </summary>
        private void UpdateThumbnailWithoutModifyingDesign()
        {
            var currentLabelDesign = LabelDesignFile.Instance;
            if (!currentLabelDesign.HasElmUpdatedThumbnail && !currentLabelDesign.HasMultipleLabelSets)
            {
                try
                {
                    _fileSavingSemaphore.Wait();

                    string fileName = currentLabelDesign.FileName;
                    if (fileName != null)
                    {
                        string? directory = Path.GetDirectoryName(fileName);

                        if (DeviceInfo.Platform == DevicePlatform.iOS && directory != string.Empty)
                        {
                            fileName = Path.GetFileName(fileName);
                        }

                        var path = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, fileName);

                        if (IsTemplate)
                        {
                            //Apply eligibility to editable entities before saving thumbnail since touch target feedback for editable entities only show up temporarily in editor until changing views.
                            EditorControlInstance.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(false, null);
                        }

                        bool applyOrientation = currentLabelDesign?.PartInfo?.OutputOrientation == LabelOutputOrientation.Landscape;
                        LabelDesignFile.UpdateThumbnail(EditorControlInstance.EditorSurfaceInstance.MakeThumbnail(128, 128, applyOrientation, false), path);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(this.GetType(), ex, "Error while trying to update the thumbnail on exit.", nameof(UpdateThumbnailWithoutModifyingDesign));
                }
                finally
                {
                    _fileSavingSemaphore.Release();
                }
            }
        }

       private void OnUserChangedLeaderTrailerSetting()
        {
            if (Common.IsELMLite)
            {
                CreateNewLabelAndScaleExistingObjects(CurrentSettingsModel, EditorControlInstance.EditorSurfaceInstance.Frame, EditorControlInstance.EditorSurfaceInstance.FrameWidth, EditorControlInstance.EditorSurfaceInstance.IsFramePrint, EditorControlInstance.EditorSurfaceInstance.IsFrameCut, true, CurrentSettingsModel.RibbonColor, false);
            }
            else
            {
                LabelDesignFile.Instance.PartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey || (CurrentSettingsModel.IsWiremarkMode && CurrentSettingsModel.Orientation == LabelOutputOrientation.Portrait);
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
            }
        }

        private async Task OnShareLabelTapped(Microsoft.Maui.Controls.Label labelView)
        {
            await ClosePopups();

            var fileService = Common.GetInstance<ILocalFileService>();
            SaveSettingEnum saveSetting = AppSettings.LabelSaveSetting;
            string fullLocalFilePath = fileService.GetPathRelativeToUserFilesDirectory(LabelDesignFile.Instance.FileName);
            bool labelDesignFileExists = fileService.FileExistsNonAsync(fullLocalFilePath);

            if (!IsReadOnly && !LabelDesignFile.Instance.IsTemplate && ((_fileSaveNeeded && saveSetting != SaveSettingEnum.SaveSetting_Always) || (!labelDesignFileExists && saveSetting != SaveSettingEnum.SaveSetting_Always)) )
            {
                await Common.CustomNavigation.OpenPopupMessage("SaveToShareTitle".Localize(), "SaveToShareText".Localize(), "SAVE".Localize(), "CANCEL".Localize(), true, async () =>
                {
                    var saveSuccessful = await SaveLabel(true);
                    if (saveSuccessful)
                    {
                        // Recompute the full local file path (from the file service) since the filename may have changed as a result of the save operation.
                        fullLocalFilePath = fileService.GetPathRelativeToUserFilesDirectory(LabelDesignFile.Instance.FileName);
                        await Common.ShareFile(fullLocalFilePath, labelView);
                    }
                });
            }
            else
            {
                bool attemptedShare = true;

                //If user has selected "save mode" in settings (SaveSetting = 0) - always attempt save before sharing (even if the file exists or is unmodified).
                if (saveSetting == SaveSettingEnum.SaveSetting_Always)
                {
                    if (_fileSaveNeeded || !labelDesignFileExists)
                    {
                        attemptedShare = await SaveLabel(true);
                        fullLocalFilePath = fileService.GetPathRelativeToUserFilesDirectory(LabelDesignFile.Instance.FileName);
                    }
                }

                if (attemptedShare)
                {
                    await Common.ShareFile(fullLocalFilePath, labelView);
                }
            }
           
        }

        private void OnUndoHistoryChanged(object sender, HistoryChangeArgs e)
        {
            ((Command)UndoCommand).ChangeCanExecute();
            ((Command)RedoCommand).ChangeCanExecute();

            int currentSelectedLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber; //Grab current label number to make sure that arg.LabelNumber (undo/redo) doesn't foul this up.

            if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsModel)
            {
                dualEntitySettingsModel.ResetDualEntitiesForUpdatedDesign(EditorControlInstance.EditorSurfaceInstance);
            }

            //If the next label is not among the ribbon previews, scroll to it and select it on the ribbon
            if ((RibbonFooter is not null) && !(RibbonFooter.PagesControl.Children.OfType<PreviewLabelView>().Select(p => p.LabelNumber).Contains(currentSelectedLabelNumber + 1)))
            {
                RibbonFooter.ScrollToChildLocation(currentSelectedLabelNumber + 1);
                RibbonFooter.Refresh();
                RibbonFooter.SelectLabel(currentSelectedLabelNumber + 1);
            }

            if (e.Action == HistoryChangeAction.Undo || e.Action == HistoryChangeAction.Redo)
            {
                //If an undo/redo item was executed and the file is in wiremark mode then update the wiremark mode selection if the number of labels in the design changed
                if (LabelDesignFile.Instance.IsLineMode)
                {
                    if (CurrentSettingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel defaultSettingsSupportsNumberOfRowsBaseModel)
                    {
                        var zoneEntity = EditorControlInstance.EditorSurfaceInstance.LabelDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
                        if (zoneEntity is not null)
                        {
                            defaultSettingsSupportsNumberOfRowsBaseModel.IsWiremarkMode = zoneEntity.IsWiremarked;
                        }
                    }
                }
            }
        }

        private async Task OnSetupBreakerBox(bool doClearUndoHistory = false)
        {
            if (!IsBreakerBox)
            {
                await Task.CompletedTask;
            }

            try
            {
                _launchBreakerBoxSetup = false;

                var currentLabel = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel;
                currentLabel.DeselectAllShapes();

                RemovePopupMenu();

                FullPageDarkScrim.IsVisible = false;

                await HideAllSlideViews();

                var partLoaded = await PrinterConnectionHelper.GetPartLoadedInPrinter();

                bool yNumberIsTallEnough = _printerStatusView.ViewModel.ValidSupply && partLoaded?.DefaultYNumber == CurrentSettingsModel.YNumber;

                var labelNumber = currentLabel.LabelNumber < BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels.Count ? currentLabel.LabelNumber : 0;

                var setupView = new BreakerBoxSetupView(BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels[labelNumber].Clone() ?? AppSettings.LastUsedOrDefaultBreakerBoxModelSettings, CurrentSettingsModel as DefaultSettingsBreakerBoxModel, yNumberIsTallEnough);

                setupView.BeginEditingTappedEvent += (_, arg) => OnBeginEditingAfterBreakerBoxSetup(arg.Item1, arg.Item2.ToString(), doClearUndoHistory).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from breaker box setup to begin editing."));

                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    var page = new BreakerBoxSetupPage(setupView) { CloseCommand = new AsyncCommand(OnGoHomeFromSetupPage, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from breaker box setup to navigate home.")) };
                    await Common.CustomNavigation.PushAsync(page);
                }
                else
                {
                    FullPageDarkScrim.IsVisible = true;

                    MainLayout.Children.Add(setupView);
                    PositionTabletLabelSetupView();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to edit breaker box settings.");
            }
        }

        private async Task OnBeginEditingAfterBreakerBoxSetup(BreakerBoxModel breakerBoxModel, string selectedYNumber, bool doClearUndoHistory)
        {
            int currentLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber < BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels.Count ? EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber : 0;
            var currentLabelBreakerBoxModel = BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels[currentLabelNumber];

            if (currentLabelBreakerBoxModel is not null)
            {
                if (BreakerBoxModelAppData.AreBreakingChangesBeingMade(currentLabelBreakerBoxModel, breakerBoxModel) || CurrentSettingsModel.YNumber != selectedYNumber)
                {
                    var updatedModel = CurrentSettingsModel.Clone();
                    updatedModel.YNumber = selectedYNumber;
                    updatedModel.Orientation = breakerBoxModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

                    //Make sure user hasn't already made changes to the current label.
                    if(LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey()) || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any())
                    {
                        await ShowCreateNewLabelPopUp("CreateNewLabel_Title".Localize(), "HomePage_CreateNewBreakerBoxLabelMessage".Localize(), updatedModel, null, 0, true, false, () =>
                        {
                            AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;
                        }, true, true);
                        return;
                    }

                    //Update last used breaker box model settings
                    BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels[currentLabelNumber] = breakerBoxModel;
                    AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;

                    CurrentSettingsModel = updatedModel;
                    AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                    await CreateNewLabel(CurrentSettingsModel);

                    if (RibbonFooter is not null)
                    {
                        //Show or hide the "main" add button in the ribbon - for continuous media - based on whether the leader/trailer cuts are required, or not.
                        RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
                        RibbonFooter.Refresh();
                    }

                    await DismissLabelSetup();

                    OnZoomToFit();

                    //Required to let surface rects settle to final size, will be same as existing zoom vals otherwise. Allows user to still pan zoom after intializing zoom so pan zoom stays on screen.
                    EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                    Task.Delay(500).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(OnZoomToFit)).SafeFireAndForget();
                }
                else
                {
                    //Make sure yellow has been draw in if moved to a larger format.
                    bool result = new BreakerBoxModelEqualityComparer().Equals(currentLabelBreakerBoxModel, breakerBoxModel);

                    _fileSaveNeeded = _fileSaveNeeded || !result;

                    BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels[currentLabelNumber] = breakerBoxModel;

                    AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;

                    //Update the existing label attributes, add the yellow border or yellow fill, to match the updated settings.
                    if (!result)
                    {
                        var historyItemData = ((DefaultSettingsBreakerBoxModel)CurrentSettingsModel).UpdateDesignForNewLabel(breakerBoxModel, LabelDesignFile.Instance.PartInfo, EditorControlInstance.EditorSurfaceInstance.LabelDesign, currentLabelNumber, EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);

                        //Add command history so the action/dialog is undoable
                        historyItemData.NewModel = breakerBoxModel;
                        historyItemData.PreviousModel = currentLabelBreakerBoxModel;
                        EditorControlInstance.EditorSurfaceInstance.PushUndoItem(new BreakerBoxModelChangedHistoryItem(historyItemData, (undoRedoData, undoRedoAction) =>
                        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'BreakerBoxModelAppData.GetAppDataInstance(UdfDesign)' is unsupported on: 'ios', 'maccatalyst'
                            BreakerBoxModelAppData.GetAppDataInstance(undoRedoData.LabelDesign).BreakerBoxModels[undoRedoData.LabelNumber] = undoRedoAction == HistoryChangeAction.Undo ? undoRedoData.PreviousModel : undoRedoData.NewModel;
#pragma warning restore CA1416
                            //Only update the label in view if it's the current label on the surface.
                            if (currentLabelNumber == undoRedoData.LabelNumber)
                            {
                                UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(undoRedoData.LabelDesign, undoRedoData.PartInfo, undoRedoData.LabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));
                            }
                        }));
                    }

                    UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo, currentLabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));

                    if (doClearUndoHistory)
                    {
                        EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                        _userModifiedLabel = _fileSaveNeeded = false;
                    }

                    await DismissLabelSetup();
                }
            }
            OnPropertyChanged("CanHideThumbnailsOption");
        }

        private async Task OnSetupTerminalBlock(bool doClearUndoHistory = false) //This can be used to create a new label or to modify the current label. (Only catch is opening undo history, but is clearajble when false and for new labels.)
        {
            if (!IsTerminalBlock)
            {
                await Task.CompletedTask;
            }

            try
            {
                _launchTerminalBlockSetup = false;

                var currentLabel = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel;
                currentLabel.DeselectAllShapes();

                RemovePopupMenu();

                FullPageDarkScrim.IsVisible = false;
                await HideAllSlideViews();

                var partLoaded = await PrinterConnectionHelper.GetPartLoadedInPrinter();

                bool yNumberIsTallEnough = _printerStatusView.ViewModel.ValidSupply && partLoaded?.DefaultYNumber == CurrentSettingsModel.YNumber;

                var terminalBlockModel = TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabel.LabelNumber].Clone() ?? AppSettings.LastUsedOrDefaultTerminalBlockModelSettings;
                var setupView = new TerminalBlockSetupView(terminalBlockModel, CurrentSettingsModel as DefaultSettingsTerminalBlockModel, yNumberIsTallEnough);

                setupView.BeginEditingTappedEvent += (sender, arg) => SetupTerminalBlockModelAsync(arg.Item1, arg.Item2.ToString(), doClearUndoHistory).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from terminal block setup to begin editing."));

                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    var page = new TerminalBlockSetupPage(setupView) { CloseCommand = new AsyncCommand(OnGoHomeFromSetupPage, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from terminal block setup to navigate home.")) };
                    await Common.CustomNavigation.PushAsync(page);
                }
                else
                {
                    FullPageDarkScrim.IsVisible = true;

                    MainLayout.Children.Add(setupView);
                    PositionTabletLabelSetupView();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to edit terminal block settings.");
            }
        }

        private async Task OnSetupWrap(bool newLabel = false)
        {
            if (CurrentAppType != AppDefaults.AppType.CableWrap)
            {
                await Task.CompletedTask;
            }

            try
            {
                _launchWrapSetup = false;

                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

                RemovePopupMenu();

                FullPageDarkScrim.IsVisible = false;

                await HideAllSlideViews();

                var partLoaded = await PrinterConnectionHelper.GetPartLoadedInPrinter();

                bool yNumberIsTallEnough = _printerStatusView.ViewModel.ValidSupply && partLoaded?.DefaultYNumber == CurrentSettingsModel.YNumber;

                var setupView = new WrapSetupView(CurrentSettingsModel as DefaultSettingsCableWrapModel, yNumberIsTallEnough);

                setupView.BeginEditingTappedEvent += (_, arg) => OnBeginEditingAfterWrapSetup(setupView, arg, newLabel).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from wrap setup to begin editing."));

                await setupView.Initialize();

                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    var page = new WrapSetupPage(setupView) { CloseCommand = new AsyncCommand(OnGoHomeFromSetupPage, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from wrap setup to navigate home.")) };
                    await Common.CustomNavigation.PushAsync(page);
                }
                else
                {
                    FullPageDarkScrim.IsVisible = true;
                    MainLayout.Children.Add(setupView);
                    PositionTabletLabelSetupView();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to edit wrap settings.");
            }
        }

        #endregion
    }
}

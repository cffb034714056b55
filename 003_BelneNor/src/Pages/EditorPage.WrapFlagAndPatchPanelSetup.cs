/*
 * Handles the editor page's return from wrap, flag and patch panel setup, and opens the flag and
 * patch panel setup screens. On return, each handler compares the edited model with
 * CurrentSettingsModel. A breaking change either asks the user about creating a new label or
 * builds one directly. Other changes are applied in place to the shared LabelDesignFile.Instance
 * design and part info and to the editor surface. Opening setup clears the selection, popups and
 * slide views, checks whether the printer's loaded part matches the current YNumber, and shows the
 * view as a pushed page on phones or as an overlay above a dark scrim elsewhere. The view's
 * BeginEditingTappedEvent starts the matching handler fire-and-forget, with errors logged.
 */
#nullable enable
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.PatchPanel;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.Pages.SetupPages;
using PE.Ble;
using PE.Printing;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelProperties.PropertyHolders;
using SkiaSharp;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using Application = Microsoft.Maui.Controls.Application;


namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        #region Methods
        /// <summary>
        /// Applies wrap setup results, reading both labelSetupView.Model and wrapModel. A breaking
        /// change either asks the user, when the first side holds text, or recreates the label.
        /// Otherwise YNumber, ribbon color, length or fit-to-content, orientation and wiremark
        /// changes are applied one by one, each setting reloadLabel so the header and listeners are
        /// updated once at the end. If part info or the current model is null, it returns without
        /// dismissing setup.
        /// </summary>
        private async Task OnBeginEditingAfterWrapSetup(WrapSetupView labelSetupView, DefaultSettingsCableWrapModel wrapModel, bool newLabel)
        {

            var partInfo = LabelDesignFile.Instance.PartInfo;
            bool reloadLabel = false;
            // This field is recorded before the null check, so it changes even when the method
            // returns early.
            _yNumberFromLoadedSupplyChanged = labelSetupView.Model.YNumber;
            if (partInfo == null || CurrentSettingsModel == null)
                return;

            CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(labelSetupView.Model);
            DefaultSettingsCableWrapModel model = (DefaultSettingsCableWrapModel) CurrentSettingsModel;

            // The breaking check uses wrapModel; later steps read YNumber, ribbon color,
            // orientation and wiremark from labelSetupView.Model, but length and fit-to-content
            // from wrapModel.
            if (CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(wrapModel) == ModelChangeType.Breaking)
            {
                // Only rich text entities with non-empty text count. A label with no such text is
                // replaced without asking.
                if (LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
                    .Any(r => r is RichTextEntity { Value.Text: not "" }))
                {
                    // Both popups take the same arguments. Only the message differs, with a
                    // wrap-specific message when the wrap type itself changed.
                    if (wrapModel.WrapType != model.WrapType)
                        await ShowCreateNewLabelPopUp(
                            "CreateNewLabel_Title".Localize(), 
                            "HomePage_CreateNewWrapLabelMessage".Localize(),
                            wrapModel,
                            null,
                            0,
                            true,
                            false,
                            null,
                            true,
                            true);
                    else
                        await ShowCreateNewLabelPopUp(
                            "CreateNewLabel_Title".Localize(), 
                            "CreateNewLabel_Message".Localize(),
                            wrapModel,
                            null,
                            0,
                            true,
                            false,
                            null,
                            true,
                            true);
                }
                else
                {
                    // With no text to lose, the setup model becomes current and a label is created
                    // directly, then defaults are saved and setup dismissed before zoom-to-fit is
                    // enabled.
                    CurrentSettingsModel = labelSetupView.Model;
                    await CreateNewLabel(CurrentSettingsModel, null, 1, false, true);
                    RibbonFooter?.Refresh();

                    AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                    await DismissLabelSetup();
                    EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                }
            }
            else
            {
                bool fontChange = false;
                // On a YNumber change the part's default YNumber follows. The first side's back
                // color takes the tape color from the parts database only when one is found,
                // otherwise it is left as it was. UpdateLabel then redraws from the changed design
                // and part info.
                if (CurrentSettingsModel.YNumber != labelSetupView.Model.YNumber)
                {
                    reloadLabel = true;

                    CurrentSettingsModel.YNumber = labelSetupView.Model.YNumber;
                    LabelDesignFile.Instance.PartInfo.DefaultYNumber = CurrentSettingsModel.YNumber;

                    var color = Common.GetPartsDb().GetTapeColorByYNumber(CurrentSettingsModel.YNumber)?.Color;
                    if (color != null)
                        LabelDesignFile.Instance.UdfDesign.FirstSide.BackColor = color.Value;

                    EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign,
                        LabelDesignFile.Instance.PartInfo);
                }

                // On a ribbon color change, both the fore and back default colors for new entities
                // are set, all existing objects are recolored, and the color is stored as last
                // used for the selected printer, whose name may be null.
                if (CurrentSettingsModel.RibbonColor != labelSetupView.Model.RibbonColor)
                {
                    reloadLabel = true;

                    CurrentSettingsModel.RibbonColor = labelSetupView.Model.RibbonColor;
                    LabelDesignFile.Instance.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;
                    EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(null)
                        .LabelEntityProperties.ForeColor = CurrentSettingsModel.RibbonColor;
                    EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(null)
                        .LabelEntityProperties.BackColor = CurrentSettingsModel.RibbonColor;
                    EditorSurface.ChangeAllObjectsToColor(
                        EditorControlInstance.EditorSurfaceInstance.LabelDesign, CurrentSettingsModel.RibbonColor);
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                    LastUsedRibbonPerPrinterAppSettingsManager.SetLastUsedRibbonColorForPrinter(CurrentSettingsModel.RibbonColor.ToMauiColor(),  AppSettings.SelectedPrinterInformation?.Name);
                }

                // A change to either length or fit-to-content marks the file as needing a save and
                // the label as needing a reload.
                if (CurrentSettingsModel.LabelLength != wrapModel.LabelLength ||
                    CurrentSettingsModel.FitToContent != wrapModel.FitToContent)
                {
                    _fileSaveNeeded = true;
                    reloadLabel = true;
                    // Turning fit-to-content on copies the length, allows auto-resize, seeds the
                    // selected label's override length if absent, and resets the part to the
                    // auto-size length. Turning it off only sets fontChange, which is later passed
                    // to the out-of-zone check, and the fixed-length path below runs.
                    if (CurrentSettingsModel.FitToContent != wrapModel.FitToContent)
                    {
                        CurrentSettingsModel.FitToContent = wrapModel.FitToContent;

                        if (CurrentSettingsModel.FitToContent)
                        {
                            CurrentSettingsModel.LabelLength = wrapModel.LabelLength;
                            // This is to make sure we trigger the resize and reposition of the label inside the canvas
                            EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize =
                                CurrentSettingsModel.FitToContent;
                            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

                            int? labelLength = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region
                                .LabelContents
                                .Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber)
                                .OverrideLabelLength;
                            // Example: a LabelPageLength of 1.5 seeds an override of 15000; the
                            // int cast drops any further fraction.
                            if (labelLength == null)
                            {
                                // labels content does not contain any data for length
                                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region
                                    .LabelContents
                                    .Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber)
                                    .OverrideLabelLength = (int)(LabelDesignFile.Instance.PartInfo.LabelPageLength * 10000);
                            }
                            EditorControlInstance.EditorSurfaceInstance.UpdateLineModeLabelForPartChange(
                                LabelDesignFile.Instance.UdfDesign, partInfo); 
                            // The same scaling applies here, so a wrap length of 2.25 resets the
                            // part to 22500.
                            EditorControlInstance.EditorSurfaceInstance.ResetPartToAutoSizeLength( (int) (wrapModel.LabelLength * 10000));
                        }
                        else
                        {
                            fontChange = true;
                        }

                    }

                    // This path runs both when fit-to-content was just turned off and when only
                    // the length changed with fit-to-content already off. Clearing every content's
                    // OverrideLabelLength removes the per-content lengths that the fit-to-content
                    // path sets.
                    if (!CurrentSettingsModel.FitToContent)
                    {
                        CurrentSettingsModel.LabelLength = wrapModel.LabelLength;
                        AppSettings.SavedContinuousLabelLength = wrapModel.LabelLength;
                        EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;
                        foreach (LabelContent content in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
                        {
                            content.OverrideLabelLength = null;
                        }

                        // Only continuous parts have their height recomputed; other parts keep the
                        // height they have.
                        if (partInfo.IsContinuous)
                        {
                            // The unprintable top is subtracted once when trailer printing is off,
                            // or in wiremark mode with portrait output, and twice otherwise.
                            // Example: a length of 20000 after PartDimensionInTenThousandths with
                            // UnPrintableTop 500 gives a Height of 19000, or 19500 with the factor
                            // 1. Every zone then gets that same height.
                            int trailerPrintDivisor = (AppSettings.DontPrintTrailerKey ||
                                                       (CurrentSettingsModel.IsWiremarkMode &&
                                                        partInfo.OutputOrientation ==
                                                        LabelOutputOrientation.Portrait))
                                ? 1
                                : 2;
                            partInfo.Height =
                                CurrentSettingsModel.LabelLength.PartDimensionInTenThousandths() -
                                partInfo.UnPrintableTop *  trailerPrintDivisor;
                            foreach (LabelZoneInfo info in partInfo.Zones)
                            {
                                info.Height = partInfo.Height;
                            }
                        }

                        // Part info is stored back before UpdateLabel reads it from
                        // LabelDesignFile.
                        LabelDesignFile.Instance.PartInfo = partInfo;

                        EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign,
                            LabelDesignFile.Instance.PartInfo);

                        // The frame is refreshed only when the surface has one.
                        var frame = EditorControlInstance.EditorSurfaceInstance.Frame;
                        if (frame != null)
                            EditorControlInstance.EditorSurfaceInstance.UpdateFrame(true);
                    }
                }

                // An orientation change goes into part info and is stored before
                // OnOrientationChanged runs and the label is redrawn.
                if (CurrentSettingsModel.Orientation != labelSetupView.Model.Orientation)
                {
                    reloadLabel = true;
                    CurrentSettingsModel.Orientation = labelSetupView.Model.Orientation;
                    partInfo.OutputOrientation = CurrentSettingsModel.Orientation;
                    LabelDesignFile.Instance.PartInfo = partInfo;
                    
                    OnOrientationChanged();

                    EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign,
                        LabelDesignFile.Instance.PartInfo);

                }

                // The wiremark toggle gathers zone containers from all regions of the design, but
                // refreshes and deselects shapes only on the selected label.
                if (CurrentSettingsModel.IsWiremarkMode != labelSetupView.Model.IsWiremarkMode)
                {
                    reloadLabel = true;

                    CurrentSettingsModel.IsWiremarkMode = labelSetupView.Model.IsWiremarkMode;
                    List<ZoneContainerEntity> zones = LabelDesignFile.Instance.UdfDesign.Regions
                        .SelectMany(r => r.LabelEntities.OfType<ZoneContainerEntity>()).ToList();

                    EditorControlInstance.EditorSurfaceInstance.ToggleWireMarkMode(zones);
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
                }

                // The part info header is serialized, a design-changed message is sent with -1,
                // and LabelDimensions is raised. This happens once, however many settings changed.
                if (reloadLabel)
                {
                    LabelDesignFile.Instance.HeaderData["PartInfo"] = partInfo.GetBasicDataXmlString();
                    WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
                    OnPropertyChanged(nameof(LabelDimensions));
                }

                // wrapModel replaces the current model only after every comparison above has read
                // the old values from CurrentSettingsModel.
                CurrentSettingsModel = wrapModel;
                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                CheckLabelsForOutOfZoneErrors(-1, fontChange);
                await DismissLabelSetup();

                // With nothing selected, the page returns to edit mode. Otherwise, if the preview
                // shows a text input view, focus is dropped and restored after 500 ms.
                if (!EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.GetSelectedEntities()
                    .Any())
                    ShowEditMode();
                else
                {
                    // Returns without touching focus when the preview area holds any other
                    // content.
                    if (_previewAreaContentPresenter.Content is not TextInputPreviewAreaView textInputView) return;
                    textInputView.UnFocusToInput();
                    await Task.Delay(500);
                    textInputView.SetFocusToInput();
                }
            }
        }

        /// <summary>
        /// Auto-fit is wanted for every wrap type except ContinuousSelfLam, and for
        /// ContinuousSelfLam only when fit-to-content is off. Example: ContinuousSelfLam with
        /// FitToContent true gives false. When this differs from the editor's selection setting,
        /// the selection, the default properties and each rich text entity in the active region are
        /// updated, and true is returned.
        /// </summary>
        private bool SetAutofitFontForWrapSetupChanges(DefaultSettingsCableWrapModel wrapModel)
        {
            bool fontChange = false;
            EditorSurface editor = EditorControlInstance.EditorSurfaceInstance;
            // A null AutoFit setting counts as off.
            bool autoFitInEditor = editor.SelectionPropertiesInstance.RichTextProperties.AutoFit is true;
            bool autoFiltInModel = wrapModel.WrapType != DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam || !wrapModel.FitToContent;

            if (autoFitInEditor != autoFiltInModel)
            {
                fontChange = true;
                editor.SelectionPropertiesInstance.RichTextProperties.AutoFit = autoFiltInModel;
                editor.GetDefaultProperties(null).RichTextProperties.AutoFit = autoFiltInModel;
                foreach (RichTextEntity richTextEntity in editor.ActiveRegion.LabelEntities
                            .GetNonContainerEntities().OfType<RichTextEntity>())
                {
                    richTextEntity.AutoFit = autoFiltInModel;
                }
            }

            return fontChange;
        }

        /// <summary>
        /// Opens flag setup. CurrentSettingsModel is passed as a flag model, which is null when it
        /// is another model type. doClearUndoHistory is carried through to the begin-editing
        /// handler. Exceptions raised while opening are logged and not rethrown.
        /// </summary>
        private async Task OnSetupFlag(bool doClearUndoHistory = false)
        {
            if (!IsFlag)
                await Task.CompletedTask;
            try
            {
                // The pending-launch field is cleared before any await, so it stays cleared even
                // if a later step throws.
                _launchFlagSetup = false;
                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

                RemovePopupMenu();
                FullPageDarkScrim.IsVisible = false;
                await HideAllSlideViews();

                var partLoadedInPrinter = await PrinterConnectionHelper.GetPartLoadedInPrinter();
                // Supply counts as valid only when the printer status reports it and the loaded
                // part's default YNumber equals the current one. A null loaded part gives false.
                bool isValidSupply = _printerStatusView.ViewModel.ValidSupply && partLoadedInPrinter?.DefaultYNumber == CurrentSettingsModel.YNumber;
         
                var labelSetupView = new FlagSetupView(CurrentSettingsModel as DefaultSettingsCableFlagModel, isValidSupply);
                // The event handler cannot await, so the handler task is started fire-and-forget
                // and its exceptions are logged.
                labelSetupView.BeginEditingTappedEvent += (sender, e) =>
                    OnBeginEditingAfterFlagSetup((FlagSetupView)sender!, e, doClearUndoHistory).SafeFireAndForget(ex =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex,
                            "Error when returning from flag setup to begin editing.");
                    });
                await labelSetupView.Initialize();

                // Phones push a full page whose close command goes home. Other idioms add the view
                // to MainLayout over the visible scrim.
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    var page = new FlagSetupPage(labelSetupView)
                    {
                        CloseCommand = new AsyncCommand(() => OnGoHomeFromSetupPage(), null, ex =>
                        {
                            ProxyLogger.Instance.Error(GetType(), ex,
                                "Error when returning from flag setup to navigate home.");
                        }),

                    };
                    await BelneNor.Common.CustomNavigation.PushAsync(page);
                }
                else
                {
                    FullPageDarkScrim.IsVisible = true;
                    MainLayout.Children.Add(labelSetupView);
                    PositionTabletLabelSetupView();
                }

                // The add-objects drawer opens once after a new label is created, unless
                // first-time add coaching is due for this app type.
                if (_needToDisplayAddObjectsDrawerOnNewLabelCreation && !FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType))
                {
                    _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
                    await OnAddNewObject();
                }
            }
            catch (Exception exception)
            {
                ProxyLogger.Instance.Error(GetType(), exception,
                    "Error when tapping to edit flag settings.");
            }
        }

        /// <summary>
        /// Clears the multi-label state, notifies bindings of IsLabelHasMultiLabel and hides the
        /// bottom drawer.
        /// </summary>
        public  void OnMultiLabelImageTapped(object sender, EventArgs e)
        {
            _isLabelHasMultiLabel = false;
            OnPropertyChanged(nameof(IsLabelHasMultiLabel));
            HideBottomDrawer();
        }

        /// <summary>
        /// On a breaking change, the label is created directly, without asking, when undo history
        /// is to be cleared; otherwise the user is asked. On any other change, seven fields decide
        /// whether the label is rebuilt.
        /// </summary>
        private async Task OnBeginEditingAfterFlagSetup(FlagSetupView flagSetupView, DefaultSettingsCableFlagModel flagModel, bool doClearUndoHistory)
        {
            if (CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(flagModel) == ModelChangeType.Breaking)
            {
                if (doClearUndoHistory)
                {
                    await CreateNewLabelAfterBreakingChangeAsync(flagModel, null, 1, true);
                    await DismissLabelSetup();
                }
                else
                    await ShowCreateNewLabelPopUp(
                        "CreateNewLabel_Title".Localize(), 
                        "CreateNewLabel_Message".Localize(),
                        flagModel,
                        null,
                        1,
                        true,
                        false,
                        null,
                        true,
                        true);
            }
            else
            {
                // The selected label number is read before the rebuild and passed to both design
                // updates, so the same label stays targeted.
                int selectedLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber;
                var currentSetting = ((DefaultSettingsCableFlagModel)CurrentSettingsModel);
                bool settingsChanged =
                    flagModel.YNumber != currentSetting.YNumber ||
                    flagModel.FlagType != currentSetting.FlagType ||
                    flagModel.Orientation != currentSetting.Orientation ||
                    flagModel.FlagLengthInInches != currentSetting.FlagLengthInInches ||
                    flagModel.CableDiameterInInches != currentSetting.CableDiameterInInches ||
                    flagModel.DoRotateEnds != currentSetting.DoRotateEnds ||
                    flagModel.DoDuplicateEnds != currentSetting.DoDuplicateEnds;

                // The OR keeps any save that was already pending, even when nothing changed here.
                _fileSaveNeeded |= settingsChanged;
                // The flag model becomes current before BuildLabel, so the rebuilt part and design
                // come from the new settings.
                CurrentSettingsModel = flagModel;
                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

                if (settingsChanged)
                {
                     var partDesign = CurrentSettingsModel.BuildLabel();

                     ((DefaultSettingsCableFlagModel) CurrentSettingsModel).UpdateDesignForNewLabel(
                        partDesign.part, partDesign.design, selectedLabelNumber);
                    
                    // Design and part info are both replaced in the shared file before the editor
                    // surface is updated from them.
                    LabelDesignFile.Instance.UdfDesign = partDesign.design;
                    LabelDesignFile.Instance.PartInfo = partDesign.part;

                    await UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(partDesign.design, partDesign.part, selectedLabelNumber);
                }

                // After clearing undo history, the label counts as unmodified and unsaved-free,
                // whether or not settings changed.
                if (doClearUndoHistory)
                {
                    EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                    _fileSaveNeeded = _userModifiedLabel = false;
                }
                await DismissLabelSetup();

                RibbonFooter?.Refresh();
                PositionPrinterButton();
            }
        }

        /// <summary>
        /// Opens patch panel setup with the selected label's model from the design's app data,
        /// falling back to the last-used or default settings. On phones the method returns right
        /// after pushing the page; otherwise the view is shown over the scrim.
        /// </summary>
        private async Task OnSetupPatchPanel(bool doClearUndoHistory = false)
        {
            if (!IsPatchPanel)
                await Task.CompletedTask;
             try
             {
                 // The pending-launch field is cleared inside the try, before any await.
                 _launchPatchPanelSetup = false;
                 var selectedLabel = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel;
                 selectedLabel.DeselectAllShapes();

                 RemovePopupMenu();
                 FullPageDarkScrim.IsVisible = false;
                 await HideAllSlideViews();
                 
                 var partLoadedInPrinter = await PrinterConnectionHelper.GetPartLoadedInPrinter();
                 // As in flag setup, a null loaded part or a YNumber mismatch makes supply
                 // invalid.
                 bool isValidSupply = _printerStatusView.ViewModel.ValidSupply && partLoadedInPrinter?.DefaultYNumber == CurrentSettingsModel.YNumber;


                 var patchPanelModel = (PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[selectedLabel.LabelNumber].Clone()) ?? AppSettings.LastUsedOrDefaultPatchPanelModelSettings;
                 var labelSetupView = new PatchPanelSetupView( CurrentSettingsModel as DefaultSettingsPatchPanelModel, patchPanelModel, isValidSupply);
                 // The event passes a pair: the first item is handed on as is, and the second is
                 // converted to a string before the handler runs.
                 labelSetupView.BeginEditingTappedEvent += (_, e) =>
                     OnBeginEditingAfterPatchPanelSetup(e.Item1, e.Item2.ToString(), doClearUndoHistory)
                         .SafeFireAndForget(ex =>
                         {
                             ProxyLogger.Instance.Error(GetType(), ex,
                                 "Error when returning from patch panel setup to begin editing.");
                         });


                 if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                 {
                     var page = new PatchPanelSetupPage(labelSetupView)
                     {
                         CloseCommand = new AsyncCommand(() => OnGoHomeFromSetupPage(), null, ex =>
                         {
                             ProxyLogger.Instance.Error(GetType(), ex,
                                 "Error when returning from patch panel setup to navigate home.");
                         }),
                     };
                     await BelneNor.Common.CustomNavigation.PushAsync(page);
                     return;
                 }
             
                 FullPageDarkScrim.IsVisible = true;
                 MainLayout.Children.Add(labelSetupView);
                 PositionTabletLabelSetupView();
             }
             catch (Exception exception)
             {
                 // Errors from any step above, including the model lookup by label number, end
                 // here and are logged rather than rethrown.
                 ProxyLogger.Instance.Error(GetType(), exception,
                     "Error when tapping to edit patch panel settings.");
             }
        }
        #endregion
    }
}

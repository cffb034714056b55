using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using AsyncAwaitBestPractices;

using AsyncAwaitBestPractices.MVVM;

using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;

using Java.Net;


using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.Printing;

using CymeNia.Common;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

using ZXing.QrCode.Internal;

namespace BelneNor.Pages;

public partial class EditorPage : BaseClasses.BaseContentPage
{

    async Task SetupPatchPanelModelAsync(PatchPanelModel patchPanelModel, string selectedYNumber, bool doClearUndoHistory)
    {
        // Falls back to label 0 when the selected label number is not below the count of stored
        // patch panel models, so the indexer below stays in range; a design with no stored models
        // at all would still fail here.
        int currentLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber < PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels.Count() ? EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber : 0;

        // The slot can hold null; a null model skips the reset path entirely and goes to the
        // in-place edit branch, where the equality comparer receives the null.
        PatchPanelModel? existingPatchPanelModel = PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber];


        //Check if there are changes that will need the label to be rest or not
        if (existingPatchPanelModel != null
            && (PatchPanelModelAppData.AreBreakingChangesBeingMade(existingPatchPanelModel, patchPanelModel)
                || CurrentSettingsModel.YNumber != selectedYNumber))
        {
            //Create  a copy of the settings model used in the design
            DefaultSettingsBaseModel settingsModel = CurrentSettingsModel.Clone();

            //Alter the y number for that model and the orientation
            settingsModel.YNumber = selectedYNumber;

            // Orientation is taken from the new model rather than the current settings, so
            // switching vertical/horizontal counts through the breaking-change check and rebuilds
            // the label.
            settingsModel.Orientation = patchPanelModel.IsVertical ? LabelOutputOrientation.Vertical : LabelOutputOrientation.Horizontal;

            //Check if there is design that would need to be removed. If there is then bring a warning asking if they want to remove the current label design and start a new blank label
            //Only create a new label if there is some design entities
            if ((LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey())
                || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any()))
            {
                // Nothing is applied until the user confirms; if the popup is cancelled the stored
                // model, app defaults and current settings all keep their previous values.
                await ShowCreateNewLabelPopUp(
                    "CreateNewLabel_Title".Localize(),
                    "HomePage_CreateNewPatchPanelLabelMessage".Localize(),
                    settingsModel,
                    okCallback: async () =>
                    {
                        #region Apply the settings
                        // Writes into the slot chosen before the popup opened, so the index
                        // captured at the top is reused even if the selection moved while the
                        // popup was showing.
                        PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber] = patchPanelModel;
                        AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;
                        CurrentSettingsModel = settingsModel;
                        // Settings are saved as the app default before the label is created, so
                        // CreateNewLabel reads the new Y number and orientation from
                        // CurrentSettingsModel.
                        AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                        #endregion

                        #region Create the new label
                        // Uses CreateNewLabel's default arguments, unlike the no-design branch
                        // below, which passes designHeight 1 and turns off undo history for the
                        // new label.
                        await CreateNewLabel(CurrentSettingsModel);


                        if (RibbonFooter != null)
                        {
                            // The add button is only offered for continuous parts, and this must
                            // run after CreateNewLabel so PartInfo already reflects the new Y
                            // number.
                            RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
                            RibbonFooter.Refresh();
                        }
                        #endregion



                        #region Close things out

                        // The setup view is dismissed before zooming, so the fit is computed
                        // against the editor surface without the setup view in front of it.
                        await DismissLabelSetup();

                        OnZoomToFit();

                        // CanZoomToFit is set after the first zoom call; the delayed check below
                        // covers the case where that first call had no effect.
                        EditorControl.EditorSurfaceInstance.CanZoomToFit = true;

                        //Need to delay the zoom to fit because while the value above will set it to the correct value we want to give it time to take a little effect
                        Task.Delay(500).ContinueWith((Task t) =>
                        {
                            // Runs on a thread-pool continuation after 500 ms; only a second zoom
                            // is attempted, and any exception is swallowed by SafeFireAndForget.
                            if (!EditorControl.EditorSurfaceInstance.IsZoomedToFit)
                            {
                                Console.WriteLine("Label wasn't zoomed to fit so we are zooming to fit now");
                                OnZoomToFit();
                            }
                        }).SafeFireAndForget();

                        #endregion

                    });

            }
            else
            {
                #region Apply the settings
                // No user-made text or groups exist, so the label is rebuilt straight away without
                // asking; only app-default text would be lost.
                PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber] = patchPanelModel;
                AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;
                CurrentSettingsModel = settingsModel;
                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                #endregion

                #region Create the new label
                // designHeight 1 and addToUndoHistory false mean this rebuild leaves no undo
                // entry, since there was no user design to restore.
                await CreateNewLabel(CurrentSettingsModel, designHeight: 1, makeAllCollisionTextInvalid: false, setCurrentSelectedToFirstObject: true, addToUndoHistory: false);

                if (RibbonFooter != null)
                {
                    RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
                    RibbonFooter.Refresh();
                }
                #endregion


                #region Close things out

                await DismissLabelSetup();

                OnZoomToFit();

                EditorControl.EditorSurfaceInstance.CanZoomToFit = true;

                //Need to delay the zoom to fit because while the value above will set it to the correct value we want to give it time to take a little effect
                Task.Delay(500).ContinueWith((Task t) =>
                {
                    if (!EditorControl.EditorSurfaceInstance.IsZoomedToFit)
                    {
                        Console.WriteLine("Label wasn't zoomed to fit so we are zooming to fit now");
                        OnZoomToFit();
                    }
                }).SafeFireAndForget();

                #endregion
            }
        }
        else
        {
            #region first determine if there are any changes at all and update save file needed variable
            // A null existing model is compared here as is; any difference marks the file as
            // needing a save but never clears an earlier pending save.
            bool areModelsEqual = new PatchPanelModelEqualityComparer().Equals(existingPatchPanelModel, patchPanelModel);
            _fileSaveNeeded = _fileSaveNeeded || !areModelsEqual;
            #endregion

            //Just do it
            //We are just editing the current label not deleting

            #region Apply the settings
            PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber] = patchPanelModel;
            // Remembered as the last used settings even when nothing changed, so the next setup
            // opens with these values.
            AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;

            #region Push the item to undo history so it can be undone
            if (!areModelsEqual)
            {
                // The hard cast throws if CurrentSettingsModel is not a patch panel settings
                // model; the design is updated before the undo item is pushed, so undo starts from
                // the updated state.
                PatchPanelModelChangedHistoryItemData itemData = ((DefaultSettingsPatchPanelModel)CurrentSettingsModel).UpdateDesignForNewLabel(patchPanelModel,
                                                                                                                         LabelDesignFile.Instance.PartInfo,
                                                                                                                         EditorControlInstance.EditorSurfaceInstance.LabelDesign,
                                                                                                                         currentLabelNumber,
                                                                                                                         EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);

                // Both models are stored on the history item so the callback can swap between them
                // on undo and redo.
                itemData.NewModel = patchPanelModel;
                itemData.PreviousModel = existingPatchPanelModel;

                // Only pushed when the models differ, which keeps a no-change confirm from adding
                // an empty undo step.
                EditorControlInstance.EditorSurfaceInstance.PushUndoItem(new PatchPanelModelChangedHistoryItem(itemData, PatchPanelModelChangedHistoryItemCallback));
            }
            #endregion
            #endregion

            //We need to update the design so it gets any changes to the number of bars etc
            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(LabelDesignFile.Instance.UdfDesign,
                                                                 LabelDesignFile.Instance.PartInfo,
                                                                 currentLabelNumber).SafeFireAndForget(ex => Debug.WriteLine($"Updating label {currentLabelNumber} after patch panel setup failed: {ex.Message}"));


            #region Should we clear the undo history (This is currently only true on first time due, after that we want to keep the undo history
            // When true, this drops the undo item pushed just above and resets both dirty flags,
            // so an initial setup does not count as a user edit.
            if (doClearUndoHistory)
            {
                EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();

                // Runs before the fire-and-forget label update has finished; anything that update
                // sets on these flags may land after this reset.
                _userModifiedLabel = _fileSaveNeeded = false;
            }
            #endregion

            // Not awaited against the label update above, so the setup view can close while the
            // design is still being rebuilt.
            await DismissLabelSetup();
        }

        //Trigger an update to the setting tab that it can now be closed from the editor page if it is opened
        OnPropertyChanged("CanHideThumbnailsOption");
    }

    #region Terminal Block Label Setup


    /// <summary>
    /// Same flow as the patch panel setup, except the selected label number is used without a range
    /// check against the stored terminal block models.
    /// </summary>
    async Task SetupTerminalBlockModelAsync(TerminalBlockModel terminalBlockModel, string selectedYNumber, bool doClearUndoHistory)
    {
        int currentLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber;

        // Throws if the current label number has no matching slot in TerminalBlockModels; a null
        // slot skips the reset path.
        TerminalBlockModel? existingTerminalBlockModel = TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabelNumber];

        //Check if there are changes that will need the label to be rest or not
        if (existingTerminalBlockModel != null
            && (TerminalBlockModelAppData.AreBreakingChangesBeingMade(existingTerminalBlockModel, terminalBlockModel)
                || CurrentSettingsModel.YNumber != selectedYNumber))
        {
            //Create  a copy of the settings model used in the design
            DefaultSettingsBaseModel settingsModel = CurrentSettingsModel.Clone();

            //Alter the y number for that model and the orientation
            settingsModel.YNumber = selectedYNumber;
            // An orientation change counts through the breaking-change check and forces a rebuild
            // of the label.
            settingsModel.Orientation = terminalBlockModel.IsVertical ? LabelOutputOrientation.Vertical : LabelOutputOrientation.Horizontal;

            //Check if there is design that would need to be removed. If there is then bring a warning asking if they want to remove the current label design and start a new blank label
            //Only create a new label if there is some design entities
            if ((LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey())
                || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any()))
            {
                // The apply steps run only inside the confirm callback; cancelling leaves the
                // stored model and the app defaults untouched.
                await ShowCreateNewLabelPopUp(
                    "CreateNewLabel_Title".Localize(),
                    "HomePage_CreateNewTerminalBlockLabelMessage".Localize(),
                    settingsModel,
                    okCallback: async () =>
                    {
                        #region Apply the settings
                        TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabelNumber] = terminalBlockModel;
                        AppSettings.LastUsedOrDefaultTerminalBlockModelSettings = terminalBlockModel;
                        CurrentSettingsModel = settingsModel;
                        AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                        #endregion

                        #region Create the new label
                        // RibbonFooter is only refreshed here; the add-button visibility is not
                        // recomputed as it is in the patch panel flow.
                        await CreateNewLabel(CurrentSettingsModel);

                        RibbonFooter?.Refresh();
                        #endregion

                        #region Close things out

                        await DismissLabelSetup();

                        OnZoomToFit();

                        EditorControl.EditorSurfaceInstance.CanZoomToFit = true;

                        //Need to delay the zoom to fit because while the value above will set it to the correct value we want to give it time to take a little effect
                        Task.Delay(500).ContinueWith((Task t) =>
                        {
                            if (!EditorControl.EditorSurfaceInstance.IsZoomedToFit)
                            {
                                Console.WriteLine("Label wasn't zoomed to fit so we are zooming to fit now");
                                OnZoomToFit();
                            }
                        }).SafeFireAndForget();

                        #endregion

                    });

            }
            else
            {
                #region Apply the settings
                // No user design exists, so the settings are applied and the label rebuilt without
                // a prompt.
                TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabelNumber] = terminalBlockModel;
                AppSettings.LastUsedOrDefaultTerminalBlockModelSettings = terminalBlockModel;
                CurrentSettingsModel = settingsModel;
                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                #endregion

                #region Create the new label
                // No undo entry is created for this rebuild.
                await CreateNewLabel(CurrentSettingsModel, designHeight: 1, makeAllCollisionTextInvalid: false, setCurrentSelectedToFirstObject: true, addToUndoHistory: false);

                RibbonFooter?.Refresh();
                #endregion

                #region Close things out

                await DismissLabelSetup();

                OnZoomToFit();

                EditorControl.EditorSurfaceInstance.CanZoomToFit = true;

                //Need to delay the zoom to fit because while the value above will set it to the correct value we want to give it time to take a little effect
                Task.Delay(500).ContinueWith((Task t) =>
                {
                    if (!EditorControl.EditorSurfaceInstance.IsZoomedToFit)
                    {
                        Console.WriteLine("Label wasn't zoomed to fit so we are zooming to fit now");
                        OnZoomToFit();
                    }
                }).SafeFireAndForget();

                #endregion
            }
        }
        else
        {
            #region first determine if there are any changes at all and update save file needed variable
            // A difference here only raises the save flag and never lowers it.
            bool areModelsEqual = new TerminalBlockModelEqualityComparer().Equals(existingTerminalBlockModel, terminalBlockModel);
            _fileSaveNeeded = _fileSaveNeeded || !areModelsEqual;
            #endregion

            //Just do it
            //We are just editing the current label not deleting

            #region Apply the settings
            TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabelNumber] = terminalBlockModel;
            AppSettings.LastUsedOrDefaultTerminalBlockModelSettings = terminalBlockModel;

            #region Push the item to undo history so it can be undone
            if (!areModelsEqual)
            {
                // The `as` cast gives null for other settings types, which then throws on the call
                // rather than at the cast.
                TerminalBlockModelChangedHistoryItemData itemData = (CurrentSettingsModel as DefaultSettingsTerminalBlockModel).UpdateDesignForNewLabel(terminalBlockModel,
                                                                                                                         LabelDesignFile.Instance.PartInfo,
                                                                                                                         EditorControlInstance.EditorSurfaceInstance.LabelDesign,
                                                                                                                         currentLabelNumber,
                                                                                                                         EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);

                itemData.NewModel = terminalBlockModel;
                itemData.PreviousModel = existingTerminalBlockModel;

                // Pushed only for a real change, so undo restores PreviousModel through the
                // callback.
                EditorControlInstance.EditorSurfaceInstance.PushUndoItem(new TerminalBlockModelChangedHistoryItem(itemData, TerminalBlockModelChangedHistoryItemCallback));
            }
            #endregion

            #endregion

            //We need to update the design so it gets any changes to the number of bars etc
            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(LabelDesignFile.Instance.UdfDesign,
                                                                 LabelDesignFile.Instance.PartInfo,
                                                                 currentLabelNumber).SafeFireAndForget(ex => Debug.WriteLine($"Updating label {currentLabelNumber} after terminal block setup failed: {ex.Message}"));

            #region Should we clear the undo history (This is currently only true on first time due, after that we want to keep the undo history
            // On first setup this discards the undo item just pushed and treats the label as
            // unmodified.
            if (doClearUndoHistory)
            {
                EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                _userModifiedLabel = _fileSaveNeeded = false;
            }
            #endregion

            // Continuous fit-to-content labels are resized after the model change, since the block
            // layout can change the needed length.
            EditorControlInstance.EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();

            // Linked formatting is re-synced from the selected shape after the resize, so it
            // reflects the new layout.
            EditorControlInstance.EditorSurfaceInstance.UpdateFormatLinkedEntitiesFromSelectedShape(false);

            await DismissLabelSetup();
        }
    }
    #endregion

    #region Cable Wrap Label Setup

    /// <summary>
    /// The container is first resized to NumberOfLabels, then the per-label input views are
    /// rebuilt, then the label is recreated and the undo history cleared.
    /// </summary>
    async Task SetupCableWrapModelAsync(WrapSetupView labelSetupView, DefaultSettingsCableWrapModel wrapModel)
    {

        #region add labels to the container if more than one

        // Adds labels one at a time only while the count equals i, so a container that already has
        // enough labels is left alone; for 3 labels and a count of 1, the adds happen at i=1 and
        // i=2.
        for (var i = 1; i < wrapModel.NumberOfLabels; i++)
        {
            // Assumes Add appends the next key, so the count grows in step with i.
            if (EditorControlInstance.EditorSurfaceInstance.LabelDesign.LabelContainer.Count == i)
            {
                //Add a new label
                _ = EditorControlInstance.EditorSurfaceInstance.LabelDesign.LabelContainer.Add();
            }
        }
        #endregion

        #region Delete extra labels if there is too many
        // Refers to the same dictionary as LabelDesign.LabelContainer, so the deletes below are
        // seen through this variable.
        ConcurrentDictionary<int, LabelModel> labelContainer = EditorControlInstance.EditorSurfaceInstance.LabelDesign.LabelContainer;

        // For 5 labels and NumberOfLabels 3, the loop runs i=4 then i=3, deleting from the end so
        // lower keys stay in place.
        if (labelContainer.Count > wrapModel.NumberOfLabels)
        {
            for (int i = labelContainer.Count - 1; i >= wrapModel.NumberOfLabels; i--)
            {
                // Missing keys are skipped, since a gap in the numbering would otherwise throw on
                // the indexer.
                if (labelContainer.ContainsKey(i))
                {
                    LabelModel labelModel = labelContainer[i];
                    // DeleteCurrentLabel acts on the selection, so each label must be selected
                    // before it is deleted.
                    EditorsGotoLabelNumber(labelModel.LabelNumber);
                    _ = EditorControlInstance.EditorSurfaceInstance.LabelDesign.DeleteCurrentLabel();
                }
            }
        }

        #endregion

        #region Move to the first label for future work
        // Deleting changed the selection, so it is reset to label 0 before the element models read
        // CurrentSelectedLabel.
        EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabelNumber = 0;
        #endregion

        #region Element Model Setup
        //Setup the element tags

        TextInputPreviewAreaView? textInputPreviewAreaView;

        // Old views are unhooked before being dropped, so handlers on views that are no longer
        // used stop firing into this page.
        if (CurrentLabelElementModels.WrapModelElements != null)
        {
            #region dispose of text input preview areas for image replacement
            CurrentLabelElementModels.WrapModelElements.ToList().ForEach(pair =>
            {
                pair.Value.TextInputElement.FullTextInputView.OnValueChanged -= TextInputElement_OnValueChanged;

                pair.Value.TextInputElement.FullTextInputView.OnDisplayModeChanged -= FullTextInputView_OnDisplayModeChanged;

                // Clears the view reference before the new views are created and attached below.
                pair.Value.TextInputElement.FullTextInputView = null;

                pair.Value.AlterExistingImageAction = null;

            });
            #endregion

            // The old map is always discarded, so the null check below always rebuilds it.
            CurrentLabelElementModels.WrapModelElements = null;
        }

        if (CurrentLabelElementModels.WrapModelElements == null)
        {
            CurrentLabelElementModels.WrapModelElements = [];

            // One element model per label, keyed by LabelNumber; the loop further down looks these
            // up by index i, which relies on LabelNumber matching the container position.
            foreach (LabelModel label in labelContainer.Values.OrderBy(o => o.LabelNumber))
            {
                CurrentLabelElementModels.WrapModelElements[label.LabelNumber] = new CableWrapLabelElementModel();
            }
        }
        #endregion

        #region Complete Setup of Wrap Model Elements
        for (int i = 0; i < wrapModel.NumberOfLabels; i++)
        {
            if (CurrentLabelElementModels.WrapModelElements.ContainsKey(i))
            {
                CableWrapLabelElementModel elementModel = CurrentLabelElementModels.WrapModelElements[i];
                // labelIndex is captured per iteration so each callback targets its own label and
                // not the final value of i.
                int labelIndex = i;

                //Create the text input view
                textInputPreviewAreaView = new TextInputPreviewAreaView();
                // A separate local is captured by the callback because textInputPreviewAreaView is
                // reassigned on every iteration.
                TextInputPreviewAreaView elementTextInputView = textInputPreviewAreaView;

                //Assign the events and other properties
                textInputPreviewAreaView.OnValueChanged += TextInputElement_OnValueChanged;
                // The expansion button uses the same handler that the dispose step unhooks from
                // OnDisplayModeChanged.
                textInputPreviewAreaView.OnExpansionButtonClicked += FullTextInputView_OnDisplayModeChanged;
                textInputPreviewAreaView.AppearNearElementView(QuickSetup_LabelPreviewEntry);

                elementModel.TextInputElement.FullTextInputView = textInputPreviewAreaView;

                #region Setup the callback for the alter existing object
                elementModel.AlterExistingImageAction = () =>
                {
                    // The callback only updates its view when its own label is selected, so edits
                    // on another label do not leak into it.
                    if (EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabel == EditorControlInstance.EditorSurfaceInstance.LabelDesign.LabelContainer[labelIndex])
                    {
                        if (EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentUserSelectedShape != null)
                        {
                            elementTextInputView.Value = EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentUserSelectedShape.GetPrimaryFieldValue();
                        }
                    }
                };
                #endregion

                // Only the selected label's view is seeded with the current shape's value; the
                // others start empty.
                if (EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabel == EditorControlInstance.EditorSurfaceInstance.LabelDesign.LabelContainer[i])
                {
                    if (EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentUserSelectedShape != null)
                    {
                        textInputPreviewAreaView.Value = EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentUserSelectedShape.GetPrimaryFieldValue();
                    }
                }
            }
        }
        #endregion

        #region New label setup
        #region Apply the settings
        // The wrap settings are applied without any confirmation, unlike the patch panel and
        // terminal block flows.
        CurrentSettingsModel = wrapModel;
        AppSettings.LastUsedOrDefaultCableWrapModelSettings = wrapModel;
        AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
        #endregion

        #region Create the new label
        // The new label is created after the element models are set up, so the models exist when
        // the design is built.
        await CreateNewLabel(CurrentSettingsModel);
        #endregion
        #endregion

        #region Whole Setup
        //Update the elements

        EditorControl.EditorSurfaceInstance.LabelDesign.AppData.RenderedBitmapUpToDate = false;

        // These flags are set to true here, but the undo-history step at the end clears both
        // again.
        _userModifiedLabel = _fileSaveNeeded = true;
        #endregion


        #region Update which Text input view is being used
        // Looks up the element model by the LabelNumber of the selected label; if the key is
        // missing the input view is left unchanged and only a debug line is written.
        if (CurrentLabelElementModels.WrapModelElements.ContainsKey(labelContainer[EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabelNumber].LabelNumber))
        {
            UpdateTextInputPreviewAreaView(CurrentLabelElementModels.WrapModelElements[labelContainer[EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabelNumber].LabelNumber].TextInputElement.FullTextInputView);
        }
        else
        {
            Debug.WriteLine($"EditorPage.cs SetupWrapModel. Call UpdateTextInputPreviewAreaView.  Key NOT Found {labelContainer[EditorControlInstance.EditorSurfaceInstance.LabelDesign.CurrentSelectedLabelNumber].LabelNumber}");
        }
        #endregion


        #region Close things out

        // The view is dismissed before zooming, as in the other setup flows.
        await DismissLabelSetup();

        OnZoomToFit();

        EditorControl.EditorSurfaceInstance.CanZoomToFit = true;

        //Need to delay the zoom to fit because while the value above will set it to the correct value we want to give it time to take a little effect
        Task.Delay(500).ContinueWith((Task t) =>
        {
            // Retries the fit once after 500 ms if the first zoom did not take.
            if (!EditorControl.EditorSurfaceInstance.IsZoomedToFit)
            {
                Console.WriteLine("Label wasn't zoomed to fit so we are zooming to fit now");
                OnZoomToFit();
            }
        }).SafeFireAndForget();

        #endregion

        #region Clear the undo history (This is currently only true on first time due, after that we want to keep the undo history
        // Always clears the undo history, unlike the other setups, so wrap setup never leaves an
        // undo step or a pending save.
        EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
        _userModifiedLabel = _fileSaveNeeded = false;
        #endregion

        //Trigger an update to the setting tab that it can now be closed from the editor page if it is opened
        OnPropertyChanged("CanHideThumbnailsOption");
    }
    #endregion
}

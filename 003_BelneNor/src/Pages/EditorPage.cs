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
            settingsModel.Orientation = terminalBlockModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

            //Check if there is design that would need to be removed. If there is then bring a warning asking if they want to remove the current label design and start a new blank label
            //Only create a new label if there is some design entities
            if ((LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey())
                || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any()))
            {
                // The apply steps run only inside the confirm callback; cancelling leaves the
                // stored model and the app defaults untouched.
                // The popup's new-label choice creates the label from the settings model (setting
                // it as the current one, saving the app defaults, zooming to fit); the terminal
                // block model is stored first.
                await ShowCreateNewLabelPopUp(
                    "CreateNewLabel_Title".Localize(),
                    "HomePage_CreateNewTerminalBlockLabelMessage".Localize(),
                    settingsModel, null, 0, true, false,
                    () =>
                    {
                        TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[currentLabelNumber] = terminalBlockModel;
                        AppSettings.LastUsedOrDefaultTerminalBlockModelSettings = terminalBlockModel;
                    }, true, true);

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

    #endregion
}

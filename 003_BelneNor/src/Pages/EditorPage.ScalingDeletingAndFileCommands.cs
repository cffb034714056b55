/*
 * Rebuilds the current label from the existing one when settings or the part change, and handles
 * closing the label-setup and preview overlays, zooming, deleting objects and whole labels, and
 * the open, save, save-as and rename commands. The methods share the LabelDesignFile.Instance
 * singleton, which holds the current PartInfo and UdfDesign, along with CurrentSettingsModel, the
 * _fileSaveNeeded dirty flag and the editor surface reached through EditorControlInstance. A
 * rebuild always follows the same order: build a new part and design, store them in
 * LabelDesignFile, display them, apply frame and fit-to-content settings, then schedule
 * FinishSetup on a short dispatcher timer. Label deletion runs inside an undo change block that
 * deletes the label, removes the matching app-data model at the same index and pushes undo items.
 * After the block it re-selects a neighbouring label using 1-based numbers.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelProperties;
using CymeNia.Common;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Platform;
using System.Drawing;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Devices.Sensors;
using BelneNor.Data;
using EditorSurface = PE.LabelEditor.Mobile.EditorSurface;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        #region Build Label From/Doing Changes To Existing Label
        /// <summary>
        /// Builds a new part and design from the existing label under a new settings model, then
        /// displays them. Frame entities are stripped except in one case, a graphic-mode frame on a
        /// part with no zones, and that case instead gets its frame set on the surface. Any
        /// exception is logged and swallowed, so a failure partway leaves the page in whatever
        /// state it had reached.
        /// </summary>
        private void CreateNewLabelAndScaleExistingObjects(DefaultSettingsBaseModel model, FrameTypes? frameType, double frameWidth, bool isFramePrint, bool isFrameCut, bool isShowingDueToPartChangeInPrinter, System.Drawing.Color? ribbonColor = null, bool IsFrameRemoved = false, bool keepSameLabelAndDesign = false)
        {
            try
            {
                var labelDesignFile = LabelDesignFile.Instance;

                // A part swap changes the design, so the file is marked as needing a save;
                // ElmLiteScaleExistingObjects clears this flag instead.
                _fileSaveNeeded = true;

                // With keepSameLabelAndDesign set, the existing undo history is kept; otherwise it
                // is cleared before the design is replaced.
                if (!keepSameLabelAndDesign)
                {
                    EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                }

                // Update editor's local proprty for whether the shapes should resize to fit their content on any node changes.
                var doResizeLabelOnAutoSize = CurrentSettingsModel.FitToContent;

                // The FitToContent value captured just above still comes from the outgoing model,
                // because the model is only replaced here.
                CurrentSettingsModel = model;

                // The build reads the part and design currently held in LabelDesignFile and
                // returns a tuple whose part and design replace them below.
                var partAndDesign = model.BuildLabelFromExistingLabel(labelDesignFile.PartInfo,
                                                                      labelDesignFile.UdfDesign,
                                                                      doResizeLabelOnAutoSize,
                                                                      isShowingDueToPartChangeInPrinter,
                                                                      frameType,
                                                                      frameWidth,
                                                                      isFrameCut,
                                                                      isShowingDueToPartChangeInPrinter,
                                                                      ribbonColor,
                                                                      IsFrameRemoved,
                                                                      keepSameLabelAndDesign);

                var labelPartInfo = partAndDesign.part;
                var design = partAndDesign.design;

                if (!frameType.HasValue || !model.IsGraphicMode || labelPartInfo.Zones.Count > 0)
                {
                    // ToArray takes a snapshot so RemoveLabelEntity can change LabelEntities
                    // during the loop. The index range comes from the old design still in
                    // LabelDesignFile; with 3 labels it is 0, 1 and 2.
                    foreach (EntityBase entity in design.FirstSide.LabelEntities.Where(l => l.IsFrame()).ToArray())
                    {
                        design.FirstSide.RemoveLabelEntity(entity, Enumerable.Range(0, 
                                                           labelDesignFile.UdfDesign.FirstSide.LabelContents.Count));
                    }
                }

                // These must be stored before DisplayLabel, because the call below reads them back
                // from LabelDesignFile.
                labelDesignFile.PartInfo = labelPartInfo;
                labelDesignFile.UdfDesign = design;

                EditorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

                if (frameType.HasValue && model.IsGraphicMode && labelPartInfo.Zones.Count == 0)
                {
                    // Frame settings go onto the surface after DisplayLabel, so they apply to the
                    // newly shown design.
                    EditorControlInstance.EditorSurfaceInstance.Frame = frameType;
                    EditorControlInstance.EditorSurfaceInstance.IsFramePrint = isFramePrint;

                    //graphics-lite doesn't support these changes
                    if(!Common.IsELMLite)
                    {
                        EditorControlInstance.EditorSurfaceInstance.FrameWidth = frameWidth;
                        EditorControlInstance.EditorSurfaceInstance.IsFrameCut = isFrameCut;
                    }
                }

                // This reads FitToContent from the new model, unlike the value captured before the
                // model was replaced.
                EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = CurrentSettingsModel.FitToContent;

                // Shapes are refreshed and contents resized first, and the frame is redrawn after,
                // so it follows the resized contents.
                if (CurrentSettingsModel.FitToContent)
                {
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                    EditorControlInstance.EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();

                    if (EditorControlInstance.EditorSurfaceInstance.Frame != null)
                    {
                        EditorControlInstance.EditorSurfaceInstance.UpdateFrame(true);
                    }
                }

                // The ribbon colour is stored on the file and also used as both the default fore
                // and back colour for new entities.
                labelDesignFile.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;

                var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
                defaultProperties.LabelEntityProperties.ForeColor = CurrentSettingsModel.RibbonColor;
                defaultProperties.LabelEntityProperties.BackColor = CurrentSettingsModel.RibbonColor;

                // The flag is set before the timer starts, so it is already true when FinishSetup
                // runs on the dispatcher about 5 ms later, after this method has returned.
                DoFinishSetup = true;
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);

                // Records the part's YNumber as recently used for the model's application type.
                RecentPartsPerAppManager.AddRecentPartForApp(CurrentSettingsModel.ApplicationType, CurrentSettingsModel.YNumber);

                // Raises a change notification so bindings re-read the label dimensions for the
                // new part.
                OnPropertyChanged(nameof(LabelDimensions));

                // Printer status details are refreshed only when the rebuild was triggered by a
                // part change in the printer.
                if (isShowingDueToPartChangeInPrinter)
                {
                    _printerStatusView.ViewModel.UpdatePrinterStatusDetails();
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error when swapping parts.");
            }
        }

        /// <summary>
        /// A fixed-argument rebuild that keeps the current settings model. It always clears the
        /// undo history, always forces resize-on-auto-size and a content resize, and marks the file
        /// as not needing a save. It does not remove frame entities, record a recent part or
        /// refresh printer status. Errors are logged and swallowed, the same way as in the full
        /// rebuild.
        /// </summary>
        private void ElmLiteScaleExistingObjects()
        {
            try
            {
                var labelDesignFile = LabelDesignFile.Instance;

                // Unlike the full rebuild, this path leaves the file marked as not needing a save.
                _fileSaveNeeded = false;

                EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();

                // Update editor's local proprty for whether the shapes should resize to fit their content on any node changes.
                var doResizeLabelOnAutoSize = CurrentSettingsModel.FitToContent;

                // The literal arguments follow the same parameter order as the call above: true
                // where that call passes isShowingDueToPartChangeInPrinter fourth, no frame type
                // with width 1 and no cut, the current ribbon colour, and neither frame removal
                // nor keeping the same design.
                var partAndDesign = CurrentSettingsModel.BuildLabelFromExistingLabel(labelDesignFile.PartInfo,
                                                                      labelDesignFile.UdfDesign,
                                                                      doResizeLabelOnAutoSize,
                                                                      true,
                                                                      null,
                                                                      1,
                                                                      false,
                                                                      false,
                                                                      CurrentSettingsModel.RibbonColor,
                                                                      false,
                                                                      false);

                var labelPartInfo = partAndDesign.part;
                var design = partAndDesign.design;
              
                labelDesignFile.PartInfo = labelPartInfo;
                labelDesignFile.UdfDesign = design;

                EditorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);
                // Resizing is turned on here whatever FitToContent says, so the contents resize
                // below in every case.
                EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = true;

                // Shapes are refreshed and then contents resized, in the same order as the
                // fit-to-content branch of the full rebuild, but without a frame update.
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                EditorControlInstance.EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();
               

                labelDesignFile.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;

                var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
                defaultProperties.LabelEntityProperties.ForeColor = CurrentSettingsModel.RibbonColor;
                defaultProperties.LabelEntityProperties.BackColor = CurrentSettingsModel.RibbonColor;

                // FinishSetup is deferred through the same 5 ms dispatcher timer as in the full
                // rebuild.
                DoFinishSetup = true;
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);

                OnPropertyChanged(nameof(LabelDimensions));
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error when swapping parts.");
            }
        }
        #endregion

        #region Label Setup
        /// <summary>
        /// Runs when the full-page scrim is tapped. It closes any popup menu, starts dismissing
        /// label setup and collapses the printer status view if it is visible. DismissLabelSetup is
        /// not awaited, so the status view can collapse before the setup view has gone. Its errors
        /// are logged through SafeFireAndForget rather than thrown here.
        /// </summary>
        private void OnDismissFullPageDarkScrim()
        {
            // The scrim is hidden here only when the popup menu was showing; on tablets
            // DismissLabelSetup also hides it when it removes a setup view.
            if (PopupMenu.IsVisible)
            {
                RemovePopupMenu();

                FullPageDarkScrim.IsVisible = false;
            }

            DismissLabelSetup().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to dismiss label setup."));

            if (_printerStatusView.IsVisible)
            {
                CollapsePrinterStatusView();
            }
        }

        /// <summary>
        /// Places the first LabelSetupViewBase found in MainLayout below the blue header. Nothing
        /// happens if no such view is present.
        /// </summary>
        private void PositionTabletLabelSetupView()
        {
            LabelSetupViewBase labelSetupViewInChildren = MainLayout.Children.OfType<LabelSetupViewBase>().FirstOrDefault();

            if (labelSetupViewInChildren != null)
            {
                // Calculate the 'width' depending upon content - for when we need to jump straight to a part setup view.
                double width = labelSetupViewInChildren.GetTabletViewWidth();
                // XProportional makes only the X value proportional, so 0 pins the view to the
                // left edge; Y, width and height stay absolute.
                AbsoluteLayout.SetLayoutFlags(labelSetupViewInChildren, AbsoluteLayoutFlags.XProportional);
                // The height fills from the header's bottom to the page bottom. For example, a
                // page 800 high with a header bottom at 60 gives a view starting at y 60 and 740
                // high.
                AbsoluteLayout.SetLayoutBounds(labelSetupViewInChildren, new Rect(0, BlueHeader.Bounds.Bottom, width, this.Height - BlueHeader.Bounds.Bottom));
            }
        }

        /// <summary>
        /// On phones, label setup is a pushed page and is popped. On other idioms, it is a child
        /// view of MainLayout and is removed along with the scrim. _isLabelSetupPageOpen is cleared
        /// in every case, even when nothing was removed.
        /// </summary>
        private async Task DismissLabelSetup()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                // The page is popped only when the top of the navigation stack is a setup page, so
                // another page is never popped by mistake.
                if (Common.CustomNavigation.NavigationStack.Last() is SetupPages.BaseSetupPage)
                {
                    await Common.CustomNavigation.PopAsync();
                }
            }
            else
            {
                var labelSetupView = MainLayout.Children.OfType<LabelSetupViewBase>().FirstOrDefault();

                if (labelSetupView != null)
                {
                    MainLayout.Children.Remove(labelSetupView);
                    FullPageDarkScrim.IsVisible = false;
                }
            }

            _isLabelSetupPageOpen = false;
        }
        #endregion

        #region Preview Area
        /// <summary>
        /// Closes the preview area. It first asks for confirmation when the bound data type would
        /// change, then applies sequence, spreadsheet or date/time data. After that it hides the
        /// drawer and preview, restores the bottom drawers that apply and zooms to fit. A cancelled
        /// confirmation or a failed apply returns early, leaving the preview area showing.
        /// </summary>
        private async Task OnDismissPreviewAreaDarkScrim()
        {
            // Stops the first-time tap-to-edit bubble from appearing after the preview closes.
            _doNotShowFirstTimeTapToEditBubble = true;
            bool doContinue = true;

			// only ask for continue if we are changing the data type (think Terminal Block/WAD where date time does not change)
			if (_currentlySelectedEntity is IDataBoundEntity entity && entity.IsDataBound)
			{
				// The check compares the entity's input type with the preview view currently
				// shown; see EntityDataTypeIsChanging.
				bool entityTypeChanging = EntityDataTypeIsChanging(entity, _previewAreaContentPresenter?.Content);

				if (entityTypeChanging)
				{
                    // The popup is awaited until it closes. Cancel runs cancelAction, which clears
                    // doContinue so the method returns with nothing applied.
                    await Common.CustomNavigation.OpenPopupMessage("EditorPage_ChangingDatasourceTitle".Localize(),
                                                                   "EditorPage_ChangingDatasourceMessage".Localize(),
                                                                   "CONTINUE".Localize(),
                                                                   "CANCEL".Localize(),
                                					               showCancelButton: true, cancelAction: () => { doContinue = false; }, awaitPopupClose: true);
				}
			}

			if (!doContinue)
            {
                return;
            }

			// The sequence and spreadsheet branches flip all three flags. The drawer is not hidden
			// with animation here, no regular drawer is rebuilt, and for templates
			// SetupTemplateDrawers is skipped.
			bool setUpDrawers = true;
            bool animateDarkScrim = true;
            bool showDrawersFromMessage = false; // where we are going to click okay and now need to get what was on the drawer back there

            if (_previewAreaContentPresenter?.Content is SequencePreviewAreaView sequencePreviewAreaView)
            {
                // When applying the sequence data reports false, the method returns at once and
                // the preview area and scrim stay as they are.
                if (!await sequencePreviewAreaView.ApplySequenceData())
                {
                    return;
                }

                showDrawersFromMessage = true;
                setUpDrawers = false;
                animateDarkScrim = false;
            }
            else if (_previewAreaContentPresenter?.Content is SpreadsheetPreviewAreaView spreadsheetPreviewAreaView)
            {
                if (!await spreadsheetPreviewAreaView.ApplySpreadsheetData())
                {
                    return;
                }

                showDrawersFromMessage = true;
                setUpDrawers = false;
                animateDarkScrim = false;
            }
            else if (_previewAreaContentPresenter?.Content is DateTimePreviewAreaView)
            {
                // The date/time preview applies nothing itself. Its data is applied through the
                // first DateTimeTabPropertyView inside the tabbed property view in the bottom
                // drawer, if there is one.
                if (_bottomSlideViewContentPresenter?.Content is TabbedPropertyView tpv)
                {
                    var dateTimeView = tpv.ChildViews.OfType<DateTimeTabPropertyView>();

                    if (dateTimeView.Any())
                    {
                        dateTimeView.First().ApplyDateTimeDataToEntity();
                    }
                }
            }

            // The bottom drawer is hidden only on paths other than sequence and spreadsheet, which
            // leave animateDarkScrim true.
            if (animateDarkScrim)
            {
                await HideBottomDrawer();
            }

            PreviewAreaDarkScrim.IsVisible = false;

            HidePreviewArea();

            // Templates always show the delete button and get template drawers unless the data
            // came from a sequence or spreadsheet apply. Non-templates get the regular drawer for
            // the selected entity only when setUpDrawers is still true.
            if (IsTemplate)
            {
                ShowDeleteButton = true;

                if (!showDrawersFromMessage)
                { 
                    await SetupTemplateDrawers();
                }
            }
            else if (setUpDrawers)
            {
                ShowDeleteButton = true;

                var bottomDrawerContent = CreateBottomDrawerContent(false, _currentlySelectedEntity);
                var bottomDrawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, false);

                await DisplayBottomDrawerContent(bottomDrawerContent, bottomDrawerHeight);
            }

            // Fits the label to the visible area again after the preview and drawer changes.
            OnZoomToFit();
        }

        /// <summary>
        /// Returns true only for a data-bound entity whose input type differs from the kind of
        /// preview view shown. For example, a Sequence entity under a DateTimePreviewAreaView gives
        /// true. Any other view, including null, gives false.
        /// </summary>
        private static bool EntityDataTypeIsChanging(IDataBoundEntity dataBoundEntity, View previewAreaView)
        {
            bool result = false;
            var enumInputType = dataBoundEntity.GetInputDataType();

            if (dataBoundEntity.IsDataBound)
            {

                if (previewAreaView is DateTimePreviewAreaView)
                {
                    result = enumInputType != InputDataType.DateTime;
                }
                else if (previewAreaView is SequencePreviewAreaView)
                {
                    result = enumInputType != InputDataType.Sequence;
                }
                else if (previewAreaView is SpreadsheetPreviewAreaView)
                {
                    result = enumInputType != InputDataType.Spreadsheet;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds and shows the template bottom drawer. The same boolean goes to the fourth
        /// argument of CreateBottomDrawerContent and the second argument of
        /// CalculateBottomDrawerHeight, so the content and its height are worked out for the same
        /// variant: false under ELMLite and true otherwise.
        /// </summary>
        private async Task SetupTemplateDrawers()
        {
            View bottomDrawerContent = null;
            double bottomDrawerHeight;

            if(Common.IsELMLite)
            {
                bottomDrawerContent = CreateBottomDrawerContent(false, _currentlySelectedEntity, null, false);
                bottomDrawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, false, false);
            }
            else
            {
				bottomDrawerContent = CreateBottomDrawerContent(false, _currentlySelectedEntity, null, true);
				bottomDrawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, true, false);
			}
           
            await DisplayBottomDrawerContent(bottomDrawerContent, bottomDrawerHeight);
        }

        #endregion

        #region Zooming
        /// <summary>
        /// Sets CanZoomToFit on the surface and then zooms to a factor of 1. The analytics call
        /// uses Analytics?, so nothing is logged when Analytics is null.
        /// </summary>
        private void OnZoomActualSize()
        {
            EditorControlInstance.EditorSurfaceInstance.CanZoomToFit = true;

            EditorControl.ZoomTo(1);

            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Zoom Controls Used", "Zoom: Show Actual Size"));
        }

        private void OnZoomToFit()
        {
            // Fits the label in both directions. Many methods here call this as their last step,
            // after drawers, previews, deletes or saves change the visible area.
            EditorControl.ZoomToFit(ZoomType.Both, new Microsoft.Maui.Graphics.Size(0, 0));
        }
        #endregion

        #region Top Bar

        /// <summary>
        /// Deletes the current selection. A linked selection with no date/time entity deletes its
        /// whole linked group. Otherwise the selection is removed through the dual-entity model, if
        /// there is one, or through the surface, which may only clear data. After that the drawer
        /// is hidden, ELMLite adds a fresh object and a design-changed message is sent. Zoom-to-fit
        /// runs on every path.
        /// </summary>
        private void OnDeleteSelected()
        {
			EditorSurface editorSurface = EditorControlInstance.EditorSurfaceInstance;
            // Any selected date/time entity in the active region keeps the selection off the
            // linked-group path, even when it is linked.
            bool containsDateTime = editorSurface.SelectionManager.GetSelectedEntities(editorSurface.ActiveRegion).Any(e => e.IsDateTimeEntity(editorSurface.LabelDesign));

            if (containsDateTime == false && editorSurface.IsSelectedObjectLinked())
            {
				//Delete the whole group
				OnDeleteLinkedObjects();
            }
            else
            {
				var clearData = ShouldOnlyClearDataOnDelete();

				if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsBaseModel)
				{
					dualEntitySettingsBaseModel.RemoveEntityFromDualEntity(_currentlySelectedEntity, editorSurface);
				}
				else
                {
					// The second flag is true only when the settings model is a
					// DefaultSettingsCableFlagModel.
					editorSurface.DeleteSelectedObjects(clearData, CurrentSettingsModel is DefaultSettingsCableFlagModel);
				}

				HideBottomDrawer();

				if (IsELMLite)
				{
					//When deleting objects, we need to make sure that there is first something in it.  At the start of ELM-Lite, an empty shpe is there.  
					//Replace it immediately so that it has a "press to edit" box
					OnAddNewObject();
				}

                //Send message to update designer view
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }

            OnZoomToFit();
        }

        #endregion

        #region Drop Downs
        // Bind the command directly to the code-beside.
        private async Task OnDeleteLabel(PreviewLabelView previewLabelView)
        {
			// The numbering for the labels inside the SurfaceManager are 0-index-based, whereas the VM numbers are 1-index-based.
			EditorSurface editorSurface = EditorControl.EditorSurfaceInstance;

			// The top bar is hidden first, so it stays hidden even when the single-label check
			// below returns early.
			await HideTopBar();

            // LabelNumber is 1-based and the surface uses 0-based numbers, so label 3 becomes
            // index 2.
            int labelNumberToDelete = previewLabelView.LabelNumber - 1;

            // The last remaining label is never deleted.
            if(editorSurface.ActiveRegion.LabelContents.Count == 1)
            {
                return;
            }

			// Lots of messy internal behaviors for labels get fired off here that we don't want to undo going forwards and backwards.
			// Like renumbering and the like. We wrap them in a change block to make sure they are not recorded.
			using (editorSurface.DeclareChangeBlock())
			{
                // The override length is read before deletion so undo items can restore it. It is
                // null when LabelContents or the entry is missing.
                var labelLength = editorSurface.ActiveRegion.LabelContents?.Find(labelNumberToDelete)?.OverrideLabelLength;

                // We have to cache the wiremark values here before the labels are deleted
                // so we can push the proper wiremark values on the undo for a wiremarkning
                // once the labels are renumbered
                CymeNia.LabelEditor.CommandHistory.WiremarkState wiremarkState =
                    new CymeNia.LabelEditor.CommandHistory.WiremarkState(editorSurface, labelNumberToDelete);

                //The UDF will remove entities with the given label number and fix the remaining entities numbers (if necessary) after the deleted number
				RemovedContent entitiesRemoved = editorSurface.DeleteLabel(labelNumberToDelete);

				// Rebuild the entire app-data object, if necessary.
				if (IsBreakerBox)
				{
                    // The app-data model list is indexed by the same 0-based label number. The
                    // model is read before removal so the undo item can keep it.
                    var breakerBoxModel = BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels[labelNumberToDelete];

                    editorSurface.PushUndoItem(new BreakerBoxDeleteLabelHistoryItem(
                        new BreakerBoxDeleteLabelHistoryItemData()
                        {
                            Design = LabelDesignFile.Instance.UdfDesign,
                            Part = LabelDesignFile.Instance.PartInfo,
                            LabelNumber = labelNumberToDelete,
                            LabelLength = labelLength,
                            BreakerBoxModel = breakerBoxModel
                        },
                           (BreakerBoxDeleteLabelHistoryItemData data) =>
                           {
                               // On undo or redo the stored design, part and label number are used
                               // to rebuild that label. The call is fire-and-forget and its errors
                               // are logged.
                               UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.Design, data.Part, data.LabelNumber).SafeFireAndForget(ex =>
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error during undo/redo deleting a breaker box label."));
                           }));

                    // Removing at the same index keeps the models aligned with the renumbered
                    // labels. With 4 labels, deleting index 1 moves the models at 2 and 3 down to
                    // 1 and 2.
                    BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels.RemoveAt(labelNumberToDelete);
                }
                else if (IsTerminalBlock)
				{
                    // The terminal-block model is kept for undo and then removed at the same
                    // index, as in the breaker box branch.
                    var terminalBlockModel = TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels[labelNumberToDelete];

                    editorSurface.PushUndoItem(new TerminalBlockDeleteLabelHistoryItem(
                        new TerminalBlockDeleteLabelHistoryItemData()
                        {
                            Design = LabelDesignFile.Instance.UdfDesign,
                            Part = LabelDesignFile.Instance.PartInfo,
                            LabelNumber = labelNumberToDelete,
                            LabelLength = labelLength,
                            TerminalBlockModel = terminalBlockModel
                        },
                           (TerminalBlockDeleteLabelHistoryItemData data) =>
                           {
                               UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.Design, data.Part, data.LabelNumber).SafeFireAndForget(ex =>
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error during undo/redo deleting a terminal block label."));
                           }));

                    TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).TerminalBlockModels.RemoveAt(labelNumberToDelete);
                }
				else if (IsPatchPanel)
				{
					// The patch-panel model follows the same read, push-undo and remove-at-index
					// steps.
					var patchPanelModel = PatchPanelModelAppData
						.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[labelNumberToDelete];

					editorSurface.PushUndoItem(new PatchPanelDeleteLabelHistoryItem(
						new PatchPanelDeleteLabelHistoryItemData()
						{
							Design = LabelDesignFile.Instance.UdfDesign,
							Part = LabelDesignFile.Instance.PartInfo,
							LabelNumber = labelNumberToDelete,
							LabelLength = labelLength,
							PatchPanelModel = patchPanelModel
						},
						(PatchPanelDeleteLabelHistoryItemData data) =>
						{
							UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.Design, data.Part, data.LabelNumber).SafeFireAndForget(ex =>
								ProxyLogger.Instance.Error(GetType(), ex, "Error during undo/redo deleting a terminal block label."));
						}));

					PatchPanelModelAppData
						.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels.RemoveAt(labelNumberToDelete);
				}

                // The generic delete-labels undo item is pushed on every path, after any app-data
                // item. It holds the removed entities and the wiremark snapshot taken before
                // deletion.
                editorSurface.PushUndoItem(new DeleteLabelsHistoryItem(editorSurface, editorSurface.ActiveRegion, entitiesRemoved, wiremarkState));
			}

			// NOTE: This is outside the change block and will be 'recorded' (bookended by documented label-changes, though).
			// Outside the block, re-select.
			WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));

            // This is a 1-based number equal to the deleted 0-based index, so it selects the label
            // before the deleted one. Deleting label 3 (index 2) selects label 2; deleting label 1
            // (index 0) clamps to 1, the new first label.
            int nextSelectedLabel = labelNumberToDelete;

            if(nextSelectedLabel < 1)
            {
                nextSelectedLabel = 1;
            }
           
            // Close this page; can't go anywhere better given the logic of the labels.
            await HideDeleteLabelView();

            // Templates keep the delete button visible after a label delete; other files hide it.
            if (IsTemplate)
            {
                ShowDeleteButton = true;
            }
            else
            {
                ShowDeleteButton = false;
            }

            // The surface takes a 0-based index while the ribbon footer takes the 1-based number.
            editorSurface.ShowLabelInSingleView(nextSelectedLabel - 1);
            RibbonFooter.SelectLabel(nextSelectedLabel);

            await RibbonFooter.ScrollToChildLocation(nextSelectedLabel, true);

            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Label deleted in Editor", "Label Deleted"));

            // Under ELMLite, once only one label remains, a new object is added and the thumbnail
            // footer is hidden.
            if(editorSurface.ActiveRegion.LabelContents.Count == 1 && IsELMLite)
            {
                await OnAddNewObject();
                HideThumbnailRibbonFooter();
            }
        }

        /// <summary>
        /// Runs the save check first; when it sets _cancelToExit, the open-labels page is not
        /// shown. Otherwise the page is resolved from the DI container and its recent files are
        /// loaded before it is pushed.
        /// </summary>
        private async Task OnOpenFileTapped()
        {
            await this.ElmLiteCheckForSave();

            if(_cancelToExit)
            {
                return;
            }

            var openLabelsPage = CymeNia.Common.DI.Container.GetInstance<ELMLiteOpenLabelsBasePage>();

            openLabelsPage.LoadRecentFiles();

            await Common.CustomNavigation.PushAsync(openLabelsPage);
        }

        private async Task OnSaveLabelTapped()
        {
            // Read-only files and templates are never saved from here.
            if (IsReadOnly || LabelDesignFile.Instance.IsTemplate)
            {
                return;
            }

            // The selection is cleared, the view fitted and popups closed before saving.
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
            OnZoomToFit();

            await ClosePopups();

            bool successfulSave = await SaveLabel(true);

            // The confirmation appears only after a successful save with the setting on; ELMLite
            // uses a different message key under the same title.
            if (successfulSave && AppSettings.ShowSaveConfirmationPopup)
            {
                if(IsELMLite)
                {
                    await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                                                                       "ELMLite_SaveFile_YourChangesHaveBeenSavedMessage".Localize());
                }
                else
                {
                    await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                                                                       "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
                }
            }
        }

        /// <summary>
        /// Save-as follows the same guards and preparation as save, but asks the save-file helper
        /// for a new name.
        /// </summary>
        private async Task OnSaveAsLabelTapped()
        {
            if (IsReadOnly || LabelDesignFile.Instance.IsTemplate)
            {
                return;
            }

            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
            OnZoomToFit();

            await ClosePopups();

            // Under ELMLite the extension is stripped, so "Label.ext" is offered as "Label"; other
            // builds pass the full file name.
            string fileName = IsELMLite ? System.IO.Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName) : LabelDesignFile.Instance.FileName;

            bool fileSaved = await _saveFileHelper.SaveFileAs(fileName);

            if (fileSaved)
            {
                // A successful save-as clears the dirty flag and notifies bindings of the new
                // FileName.
                _fileSaveNeeded = false;

                OnPropertyChanged(nameof(FileName));

                if (AppSettings.ShowSaveConfirmationPopup)
                {
                    if(IsELMLite)
                    {
                        await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                                                                           "ELMLite_SaveFile_YourChangesHaveBeenSavedMessage".Localize());
                    }
                    else
                    {
                        await SaveFileHelper.ShowSaveFileConfirmationPopup("SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                                                                           "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
                    }
                }
            }
        }

        /// <summary>
        /// Rename uses the same guards, preparation and file-name rule as save-as, then clears the
        /// dirty flag, notifies FileName and logs analytics on success.
        /// </summary>
        private async Task OnRenameLabelTapped()
        {
            if (IsReadOnly || LabelDesignFile.Instance.IsTemplate)
            {
                return;
            }

            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
            OnZoomToFit();

            await ClosePopups();

            string fileName = IsELMLite ? System.IO.Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName) : LabelDesignFile.Instance.FileName;

            bool fileRenamed = await _saveFileHelper.RenameFile(fileName);

            if (fileRenamed)
            {
                _fileSaveNeeded = false;

                OnPropertyChanged(nameof(FileName));

                AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Files", "File Renamed", "Renamed_Editor"));

                if (AppSettings.ShowSaveConfirmationPopup)
                {
                    // The rename confirmation uses its own title and message keys, with no ELMLite
                    // variant.
                    await SaveFileHelper.ShowSaveFileConfirmationPopup("RenameFile_YourFileHasBeenRenamedTitle".Localize(),
                                                                       "RenameFile_YourFileHasBeenRenamedMessage".Localize());
                }
            }
        }
        #endregion
    }
}

/*
 * Turns taps and label additions on the editor page into UI and design changes. Adding a label
 * inserts it while the surface's change block is open. For cable flag, breaker box, terminal block
 * and patch panel settings it also seeds that label's model and pushes an undo item that keeps the
 * model lists aligned with the label order. Shape taps choose what goes in the bottom drawer and
 * the preview area, based on whether the shape was just added, double tapped or editable. Label
 * and editor taps either close open views or add a new object. The handlers share
 * _currentlySelectedEntity, JustAddedShape, _showFooterRibbon and the static
 * Label.IsProcessingShapeTapped flag.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.Services;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using PE.BarcodeLibrary;
using PE.Common;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application = Microsoft.Maui.Controls.Application;
using Color = System.Drawing.Color;
using Label = PE.LabelEditor.Mobile.Label;
using Microsoft.Maui.Controls;
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.Converters;
using Microsoft.Extensions.Logging;
using Grid = Microsoft.Maui.Controls.Grid;
using Image = Microsoft.Maui.Controls.Image;
using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;



using View = Microsoft.Maui.Controls.View;

namespace BelneNor.Pages
{
    public partial class EditorPage
    {
        /// <summary>
        /// Vertically centers the selected text object only when all of these hold: the surface
        /// exists, the selection is a RichTextEntity, the settings are the custom model in graphic
        /// mode, the orientation is portrait and fit to content is on. For a single label the test
        /// is one or two entities, two only when one of them is a frame, plus exactly one
        /// non-wrapping text; for example a frame plus an unwrapped text centers, but two texts do
        /// not.
        /// </summary>
        private void VerticallyCenterSelectedTextObjectIfApplicable(int changedLabelNum)
        {
            if (EditorControlInstance?.EditorSurfaceInstance != null &&
                _currentlySelectedEntity is RichTextEntity &&
                CurrentSettingsModel is DefaultSettingsCustomModel &&
                CurrentSettingsModel.IsGraphicMode &&
                CurrentSettingsModel.Orientation is LabelOutputOrientation.Portrait &&
                CurrentSettingsModel.FitToContent)
            {
                var shouldCenter = false;
                if (changedLabelNum == -1) //ind is -1 if change applied to all labels
                {
                    // Start by assuming every label qualifies; the first label that fails sets
                    // this back to false and stops the loop.
                    shouldCenter = true;

                    foreach (LabelContent labelContent in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
                    {
                        // A label passes only when its sole entity is a RichTextEntity that does
                        // not wrap; continue skips the reset below.
                        if (labelContent.LabelEntities.Count == 1)
                        {
                            RichTextEntity entity = labelContent.LabelEntities[0] as RichTextEntity;
                            if (entity is not null && !entity.IsWrapText)
                            {
                                continue;
                            }
                        }

                        // Reached for labels with zero or several entities, or whose only entity
                        // is not an unwrapped text, so one such label blocks centering for all.
                        shouldCenter = false;
                        break;
                    }
                }
                else
                {
                    // changedLabelNum is used directly as an index into the first side's label
                    // contents, so it must be a valid label position here.
                    LabelContent labelContent = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents[changedLabelNum];
                    bool hasFrame = labelContent.LabelEntities.Any(e => e.IsFrame());
                    shouldCenter = ((labelContent.LabelEntities.Count == 1 || (labelContent.LabelEntities.Count == 2 && hasFrame)) &
                        labelContent.LabelEntities.OfType<RichTextEntity>().Count(t => !t.IsWrapText) == 1);
                }
                if (shouldCenter)
                {
                    // No centering is done while the top ruler is shown.
                    if (!RulerTop.IsVisible)
                    {
                        // TryEnter does not block: if another thread holds the lock, this call
                        // skips centering instead of waiting.
                        if (Monitor.TryEnter(SingleUiPropertyLockObject))
                        {
                            try
                            {
                                var selectedShape = EditorControlInstance.EditorSurfaceInstance.GetCurrentlySelectedShape();
                                // Centering is applied only if the selected shape is not already
                                // vertically centered, which avoids a redundant change on every
                                // edit.
                                if (selectedShape != null && !EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.IsShapeCentered(selectedShape, CenterObject.Vertical))
                                {
                                    EditorControlInstance.EditorSurfaceInstance.CenterObject(CenterObject.Vertical);
                                }
                            }
                            finally
                            {
                                // Released in finally so an exception while centering cannot leave
                                // the lock held.
                                Monitor.Exit(SingleUiPropertyLockObject);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the spreadsheet preview for the selected entity on the main thread, shows the
        /// dark scrim and the preview, then hands the loaded data to the view; nothing is shown if
        /// no content is created.
        /// </summary>
        private async Task OnSpreadsheetDataLoaded(SpreadsheetData data)
        {
            await DeviceHelper.RunOnMainThreadAsync(() =>
            {
                View content = CreatePreviewAreaContent(_currentlySelectedEntity, InputDataType.Spreadsheet);

                if (content is not null)
                {
                    PreviewAreaDarkScrim.IsVisible = true;
                    DisplayPreviewAreaContent(content);

                    (content as SpreadsheetPreviewAreaView).SpreadsheetDataInstance = data;
                }
            });
        }

        /// <summary>
        /// Inserts a new label at the current label index inside a change block and shows it. In
        /// wiremark mode it then restarts wiremarking, and for the cable flag, breaker box,
        /// terminal block or patch panel settings it seeds that label's model and pushes an undo
        /// item. After the block closes it refreshes the shapes, moves the footer selection,
        /// broadcasts the change, scrolls the footer and logs analytics.
        /// </summary>
        private void OnAddNewLabel(object obj)
        {
            EditorSurface currentSurface = EditorControlInstance.EditorSurfaceInstance;
            HideAllSlideViews();

            currentSurface.CurrentSelectedLabel.DeselectAllShapes();

            // Every change below runs while the surface's change block is open; the block is
            // disposed before the shape refresh after it.
            using (currentSurface.DeclareChangeBlock())
            {
                //Insert label design to current label number index to current design
                currentSurface.InsertLabel(currentSurface.CurrentSelectedLabelNumber);
                //Setup the breaker box models,patchpanel and terminal block model settings for newly added label according to current settings model.

                if (BelneNor.Models.LabelDesignFile.Instance.IsAutoSizeFromBWS() && !BelneNor.Models.LabelDesignFile.Instance.IsTemplate)
                {
                    // When the design is auto sized from BWS and is not a template, the new label
                    // copies the override length of the label before it; for example, a label
                    // inserted at index 3 takes its length from index 2.
                    currentSurface.ActiveRegion.LabelContents.Find(currentSurface.CurrentSelectedLabelNumber).OverrideLabelLength =
                    currentSurface.ActiveRegion.LabelContents.Find(currentSurface.CurrentSelectedLabelNumber - 1).OverrideLabelLength;
                }

                // Shows the new label first, so the wiremark and model setup below act on the
                // label now selected.
                currentSurface.ShowLabelInSingleView(currentSurface.CurrentSelectedLabelNumber);
               
                //Setup initial label model after add new.
                if (CurrentSettingsModel is { IsWiremarkMode: true })
                {
                    currentSurface.SetInitialLabelWiremarkModeOn(currentSurface.CurrentSelectedLabelNumber);
                    // For each zone container in the active region, wiremarking is restarted and
                    // the linked text is re-synced for each line from 0 up to
                    // LineNumberOfLastOriginalText inclusive; a line without a text entity is
                    // skipped.
                    foreach (ZoneContainerEntity container in EditorControlInstance.EditorSurfaceInstance.ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        container.StartWireMark();
                        RichTextEntity entity;
                        for (int lineNumber = 0; lineNumber <= container.LineNumberOfLastOriginalText; lineNumber++)
                        {
                            entity = container.LabelEntities.OfType<RichTextEntity>().
                                    FirstOrDefault(rte => rte.LineNumber == lineNumber);

                            if (entity != null)
                            { container.UpdateWiremarkLinkedEntitiesText(entity); }
                        }
                    }
                }
                
                if (CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
                {
                    // The cable flag model creates the entities for the new label, and the undo
                    // item records them as created shapes so they can be undone.
                    IEnumerable<CreatedEntity> createdEntities = cableFlagModel.UpdateDesignForNewLabel(LabelDesignFile.Instance.PartInfo,
                        LabelDesignFile.Instance.UdfDesign, currentSurface.CurrentSelectedLabelNumber);

                    currentSurface.PushUndoItem(new CreateShapeHistoryItem(false, createdEntities));
                }
                else if (CurrentSettingsModel is DefaultSettingsBreakerBoxModel breakerBoxModel)
                {
                    // The last used or default breaker box model is inserted at the new label's
                    // index, so the model list stays index-aligned with the labels.
                    BreakerBoxModel model = AppSettings.LastUsedOrDefaultBreakerBoxModelSettings;
                    BreakerBoxModelAppData.GetAppDataInstance(BelneNor.Models.LabelDesignFile.Instance.UdfDesign).BreakerBoxModels
                        .Insert(currentSurface.CurrentSelectedLabelNumber, model);

                    BreakerBoxModelChangedHistoryItemData data =
                        breakerBoxModel.UpdateDesignForNewLabel(model, currentSurface.PartInfo,
                        currentSurface.LabelDesign, currentSurface.CurrentSelectedLabelNumber, currentSurface.CurrentSelectedLabel);
                    data.NewModel = model;
                    // On undo the model at LabelNumber is removed, and on redo NewModel is
                    // inserted again at the same index. If that label is the one shown, it is
                    // refreshed in the background, and any error is logged rather than thrown.
                    currentSurface.PushUndoItem(new BreakerBoxModelChangedHistoryItem(data, ((data, undoRedoAction) =>
                    {
                        if (undoRedoAction == HistoryChangeAction.Undo)
                        {
                            BreakerBoxModelAppData.GetAppDataInstance(data.LabelDesign).BreakerBoxModels.RemoveAt(data.LabelNumber);
                        }
                        else
                        {
                            BreakerBoxModelAppData.GetAppDataInstance(data.LabelDesign).BreakerBoxModels.Insert(data.LabelNumber, data.NewModel);
                        }

                        if (currentSurface.CurrentSelectedLabelNumber == data.LabelNumber)
                        {
                            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign,
                                data.PartInfo, data.LabelNumber).SafeFireAndForget(ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label.");
                                }, continueOnCapturedContext: false);
                        }
                    })));
                    OnSetupBreakerBox(false);
                }
                else if (CurrentSettingsModel is DefaultSettingsTerminalBlockModel terminalBlockModel)
                {
                    // The terminal block branch follows the breaker box steps: it inserts the
                    // model at the label index, updates the design, records NewModel and pushes an
                    // undo item.
                    TerminalBlockModel model = AppSettings.LastUsedOrDefaultTerminalBlockModelSettings;
                    TerminalBlockModelAppData.GetAppDataInstance(BelneNor.Models.LabelDesignFile.Instance.UdfDesign).TerminalBlockModels
                        .Insert(currentSurface.CurrentSelectedLabelNumber, model);

                    TerminalBlockModelChangedHistoryItemData data =
                        terminalBlockModel.UpdateDesignForNewLabel(model, currentSurface.PartInfo,
                        currentSurface.LabelDesign, currentSurface.CurrentSelectedLabelNumber, currentSurface.CurrentSelectedLabel);
                    data.NewModel = model;
                    // The undo callback removes or reinserts the terminal block model at
                    // LabelNumber and refreshes the label if it is shown; its log message is the
                    // same text used for breaker boxes.
                    currentSurface.PushUndoItem(new TerminalBlockModelChangedHistoryItem(data, ((data, undoRedoAction) =>
                    {
                        if (undoRedoAction == HistoryChangeAction.Undo)
                        {
                            TerminalBlockModelAppData.GetAppDataInstance(data.LabelDesign).TerminalBlockModels.RemoveAt(data.LabelNumber);
                        }
                        else
                        {
                            TerminalBlockModelAppData.GetAppDataInstance(data.LabelDesign).TerminalBlockModels.Insert(data.LabelNumber, data.NewModel);
                        }

                        if (currentSurface.CurrentSelectedLabelNumber == data.LabelNumber)
                        {
                            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign,
                                data.PartInfo, data.LabelNumber).SafeFireAndForget(ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label.");
                                }, continueOnCapturedContext: false);
                        }
                    })));
                    OnSetupTerminalBlock(false);
                }
                else if (CurrentSettingsModel is DefaultSettingsPatchPanelModel)
                {
                    // The patch panel branch casts CurrentSettingsModel explicitly because the
                    // type pattern above binds no variable; otherwise it follows the same insert,
                    // update and undo steps.
                    PatchPanelModel patchPanelCopy = AppSettings.LastUsedOrDefaultPatchPanelModelSettings;
                    PatchPanelModelAppData.GetAppDataInstance(BelneNor.Models.LabelDesignFile.Instance.UdfDesign).PatchPanelModels
                        .Insert(currentSurface.CurrentSelectedLabelNumber, patchPanelCopy);

                    PatchPanelModelChangedHistoryItemData data =
                        ((DefaultSettingsPatchPanelModel)CurrentSettingsModel).UpdateDesignForNewLabel(patchPanelCopy, currentSurface.PartInfo,
                        currentSurface.LabelDesign, currentSurface.CurrentSelectedLabelNumber, currentSurface.CurrentSelectedLabel);
                    data.NewModel = patchPanelCopy;
                    // The same undo and redo callback shape keeps PatchPanelModels aligned with
                    // the label indices.
                    currentSurface.PushUndoItem(new PatchPanelModelChangedHistoryItem(data, ((data, undoRedoAction) =>
                    {
                        if (undoRedoAction == HistoryChangeAction.Undo)
                        {
                            PatchPanelModelAppData.GetAppDataInstance(data.LabelDesign).PatchPanelModels.RemoveAt(data.LabelNumber);
                        }
                        else
                        {
                            PatchPanelModelAppData.GetAppDataInstance(data.LabelDesign).PatchPanelModels.Insert(data.LabelNumber, data.NewModel);
                        }

                        if (currentSurface.CurrentSelectedLabelNumber == data.LabelNumber)
                        {
                            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign,
                                data.PartInfo, data.LabelNumber).SafeFireAndForget(ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label.");
                                }, continueOnCapturedContext: false);
                        }
                    })));
                    OnSetupPatchPanel(false);
                }

            }


            // Runs after the change block has closed, so the refresh sees the finished design.
            currentSurface.CurrentSelectedLabel.RefreshLabelShapes();

            RibbonFooter.SelectNextLabel();
            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));

            // The footer is scrolled to the zero-based label index plus one; for example, a label
            // inserted at index 2 scrolls to footer child 3.
            RibbonFooter.ScrollToChildLocation(currentSurface.CurrentSelectedLabelNumber + 1, true);

            // Analytics is null-conditional and wrapped in TryLogAnalytics, so adding a label does
            // not depend on analytics being available.
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Editing", "Label added in Editor", "Label Added");
            });
        }

        /// <summary>
        /// Preview label numbers are one-based, so 1 is subtracted to get the surface index. The
        /// dimensions are then re-announced and the view is zoomed to fit; nothing happens before
        /// the footer exists.
        /// </summary>
        private void OnLabelPreviewSelected(object sender, PreviewLabelView labelPreviewView)
		{
			if (RibbonFooter is null)
			{
				return;
			}

			EditorControl.EditorSurfaceInstance.ShowLabelInSingleView(labelPreviewView.LabelNumber - 1);
			OnPropertyChanged(nameof(LabelDimensions));
			EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
			OnZoomToFit();
		}
		private void EditorSurface_CurrentLabelNumberChangedEvent(object sender, int e)
		{
			// Only the LabelNumbersString notification is raised, so bindings to the label number
			// text refresh when the surface switches labels.
			OnPropertyChanged("LabelNumbersString"); // trigger ribbon update

		}
        /// <summary>
        /// Decides the bottom drawer and preview content for a tapped shape through separate
        /// branches: a just added shape; a double tapped, template, app default text key or empty
        /// text shape; line-type shapes; images or ELM-Lite; and a first single tap on anything
        /// else. Both contents are then shown. The early returns inside try still pass through
        /// finally, so the flag reset and the message helper notification happen on every path.
        /// </summary>
        private async void OnShapeTapped(ShapeBase arg, Label sender)
        {
            if (arg is null || sender is null)
            {
                return;
            }
            // Taps are ignored in read-only mode or while the print options page is on top of the
            // navigation stack.
            if (IsReadOnly || Common.CustomNavigation.NavigationStack.LastOrDefault() is PrintOptionsPage)
            {
                return;
            }

            // Set before any await and cleared in finally, so it marks the whole time a tap is
            // being processed.
            Label.IsProcessingShapeTapped = true;

            HideFirstTimeTapAgainToEditBubble();


            try
            {
                View bottomDrawerContent = null;
                View previewAreaView = null;
                // For an invisible shape both contents stay null, but the drawer and preview
                // display calls below still run with null.
                if (arg.IsVisible)
                {

                    //if the object was just added via a tool button or other way then we want to show the drawer without restrictions about if we allow to edit this object
                    if (JustAddedShape)
                    {
                        // we need to show PolyLine, Rectangle and Line properties for new entity straight away
                        if (arg is PolyPolyLineShape || arg is RectangleShape || arg is LineShape)
                        {
                            await ClosePopups();
                            bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
                        }
                        // when new text or barcode is added to the label we show properties displayed by pressing Properties tool 
                        else if (!(arg is ImageShape))
                        {
                            // A new text or barcode becomes the selected entity; its input data
                            // type, taken only from data-bound entities, drives the preview area
                            // and the top bar input type.
                            _currentlySelectedEntity = arg.LabelEntity;
                            await ClosePopups();

                            InputDataType? inputDatatype = null;
                            if (_currentlySelectedEntity is IDataBoundEntity dataBoundEntity)
                            {
                                inputDatatype = dataBoundEntity.GetInputDataType();
                            }
                            
                            previewAreaView = CreatePreviewAreaContent(_currentlySelectedEntity, inputDatatype);
                            TopBarInputTypeContent.SetTextInputType(inputDatatype.Value);
                            bottomDrawerContent = CreateBottomDrawerContent(true, _currentlySelectedEntity);
                        }
                        else if (arg is ImageShape)
                        {
                            await HideBottomDrawer();
                            bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
                        }
                        // Cleared so the next tap on this shape goes through the normal editing
                        // rules.
                        JustAddedShape = false;
                    }
					// but otherwise we want to show only editable entities if we allow editing in this mode
					else if (arg.IsDoubleTapped || LabelDesignFile.Instance.IsTemplate || arg.LabelEntity.HasIsAppDefaultTextKey() || IsEmptyText(arg.LabelEntity))
                    {
                        // if we have long tap on a line, a rectangle, a polyline, a data bound image or a text art we show bottom drawer
                        if (arg is PolyPolyLineShape ||
                            arg is RectangleShape || arg is LineShape ||
									(arg.LabelEntity is ImageEntity imageEntity && imageEntity.IsDataBound) ||
									arg is TextartShape)
						{
							// Lines, rectangles, polylines, data-bound images and text art get a
							// drawer without a preview area.
							bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
						}
						// if it is not an image (it could be empty text, empty barcode, etext or etc than we can show the bottom drawer)
						else if (!(arg is ImageShape))
						{
							// Text, barcode and other non-image shapes open for editing with both
							// the preview area and the drawer.
							_currentlySelectedEntity = arg.LabelEntity;
							await HideBottomDrawer();

							// we turn on "copy to all labels" for newly added text or barcodes if "Add to All labels" is turned on in template editing mode
							if (_copyNewObjectsToAllLabels && IsTemplate && 
									(IsEmptyText(arg.LabelEntity) || 
											(arg.LabelEntity is BarcodeEntity barcodeEntity && barcodeEntity.IsTemplateEntityWithDefaultValue())))
							{
								// In template editing with add-to-all-labels on, an empty text or
								// a barcode still holding its template default is switched to copy
								// to all labels.
								arg.LabelEntity.TurnOnObjectCopyToAllLabels(EditorControlInstance.EditorSurfaceInstance);
							}

							InputDataType? inputDatatype = null;
							if (_currentlySelectedEntity is IDataBoundEntity de)
							{
								inputDatatype = de.GetInputDataType();
							}

							// In ELM-Lite with the footer ribbon flag set and spreadsheet entities
							// on the label, the tap only deselects and clears the flag; nothing is
							// displayed.
							if (_showFooterRibbon && IsELMLite && AnySpreadSheetEntitiesOnLabel())
							{
								EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
								_showFooterRibbon = false;
								return;
							}

							ShowDeleteButton = false;

							TopBarInputTypeContent.SetTextInputType(inputDatatype.Value);

							previewAreaView = CreatePreviewAreaContent(_currentlySelectedEntity, inputDatatype);

							bottomDrawerContent = CreateBottomDrawerContent(true, _currentlySelectedEntity);
						}
						else
						{
                            // What remains here is an image: templates show the image prompt,
                            // while other designs show the image drawer.
                            if (LabelDesignFile.Instance.IsTemplate)
							{
								await ShowImagePrompt();
							}
                            else if (arg is ImageShape || IsELMLite)
                            {
                                await HideBottomDrawer();
                                bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
                            }
                        }
                    }
					else if (arg is PolyPolyLineShape || arg is RectangleShape || arg is LineShape ||
							arg is TextartShape)
					{
						// A single tap on line-type shapes or text art opens their drawer
						// directly, without needing a double tap.
						bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
					}
					//if image shape was the one that was just tapped (directly on the edge of the image)
					else if (arg is ImageShape || IsELMLite)
					{
						// Reached when the image edge is tapped, or for any other shape in
						// ELM-Lite.
						await HideBottomDrawer();
						bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
					}
					else 
					{
						// A first single tap on text or a barcode may show the tap-again-to-edit
						// coaching bubble, but only outside templates, when the coaching manager
						// allows it and it has not been suppressed.
						if (arg.LabelEntity is RichTextEntity || arg.LabelEntity is BarcodeEntity)
						{
							if (!IsTemplate && FirstTimeCoachingManager.ShowFirstTimeTapAgainToEditBubble && !_doNotShowFirstTimeTapToEditBubble)
							{
								ShowFirstTimeTapAgainToEditBubble();
							}
						}

						// In line mode a selected object shows the delete button instead of
						// opening an editor.
						if (EditorControlInstance.EditorSurfaceInstance.IsLineMode)
						{
							ShowDeleteButton = true;
						}

						await HideBottomDrawer();
						// This spreadsheet check is the same as the one above but without the
						// ELM-Lite condition.
						if (_showFooterRibbon && AnySpreadSheetEntitiesOnLabel())
						{
							EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
							_showFooterRibbon = false;
							return;
						}

						bottomDrawerContent = CreateBottomDrawerContent(false, arg.LabelEntity);
					}
				}
                
				// The drawer height depends on the entity and on whether the content is a sequence
				// tabbed holder.
				double drawerHeight = CalculateBottomDrawerHeight(arg.LabelEntity, false, bottomDrawerContent is SequenceTabbedPropertyViewHolder);
                await DisplayBottomDrawerContent(bottomDrawerContent, drawerHeight);
                DisplayPreviewAreaContent(previewAreaView);

                Label.IsProcessingShapeTapped = false;
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown; as an async void handler it has no
                // caller that could observe them.
                ProxyLogger.Instance.Error(GetType(), e, "Shape tapped exception");
            }
            finally
            {
                Label.IsProcessingShapeTapped = false;
                // The message helper is told the tap is done on every exit, including the early
                // returns and exceptions.
                _editorPageShapeTappedMessageHelper.MessageProcessed();
            }
        }
        
        /// <summary>
        /// True only for a RichTextEntity whose text is exactly String.Empty; whitespace-only text
        /// and non-text entities return false.
        /// </summary>
        private bool IsEmptyText(EntityBase labelEntity)
        {
            RichTextEntity textEntity = labelEntity as RichTextEntity;
            if (textEntity is null)
            {
                return false;
            }
            if (textEntity.Value.Text == String.Empty)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// In ELM-Lite every label tap adds an object. Otherwise a dual-entity settings model may
        /// handle the tap as a guide-line action first. If it does not, a tap while a popup,
        /// preview area or bottom view is open, or while objects cannot be added, only closes them,
        /// and the next tap adds an object.
        /// </summary>
        private async void OnLabelTapped(Label sender, TouchGestureArg args)
        {
            if (this.IsELMLite)
			{ 
                //always add a new object on tap on label in ELM-Lite
                await OnAddNewObject();
				return;
			}

			var bIsGuideLineEnabled = false;
			if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitiesModel)
			{
				//first consult if the label needs to be guided
				bIsGuideLineEnabled = await dualEntitiesModel.OnTapped(args, this, EditorControl.EditorSurfaceInstance);
			}

			if (!bIsGuideLineEnabled)
			{

				//  if neither popup menu, preview area or bottom slide view is opened
				//  if preview area or bottom slide view is opened - we close this view on tap
				if (PopupMenu.IsVisible ||
					MainLayout.Children.OfType<ContentView>().Any(c =>
						c.StyleId == _previewAreaStyleId && c.IsVisible) ||
					MainLayout.Children.OfType<ContentView>().Any(c =>
													c.StyleId == _bottomSlideViewStyleId && c.IsVisible) ||
					MainLayout.Children.OfType<Frame>().Any(f =>
													f.StyleId == _bottomSlideViewStyleId && f.IsVisible) ||
					!CanAddObjects)

				{
					await ClosePopups();
				}

				// if there are no popus/preview area or a drawer opened - we add new object to the label on tap
				else
				{
					await OnAddNewObject();
				}
			}
		}
        
        /// <summary>
        /// Works like the label tap handler but skips the dual-entity guide check; in ELM-Lite it
        /// closes popups before adding an object.
        /// </summary>
        private async void OnEditorTapped(EditorControl sender)
        {
            if (IsELMLite)
			{
				//always add a new object on tap on label in ELM-Lite
                await ClosePopups();
				await OnAddNewObject();
				return;
			}
			// if neither popup menu, preview area or bottom slide view is opened
			if (PopupMenu.IsVisible ||
					MainLayout.Children.OfType<ContentView>().Any(c =>
						c.StyleId == _previewAreaStyleId && c.IsVisible) ||
					MainLayout.Children.OfType<ContentView>().Any(c =>
													c.StyleId == _bottomSlideViewStyleId && c.IsVisible) ||
					MainLayout.Children.OfType<Frame>().Any(f =>
													f.StyleId == _bottomSlideViewStyleId && f.IsVisible) ||
					!CanAddObjects)

			{
				await ClosePopups();
			}

			// if there are no popus/preview area or a drawer opened - we add new object to the label on tap
			else
			{
				await OnAddNewObject();
			}
		}


    }
}

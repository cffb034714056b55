/*
 * Applies the result of the label setup screen to the open label. OnLabelSetupDone compares the
 * edited settings model with CurrentSettingsModel and takes one of three paths. A breaking change
 * rebuilds the label, but first asks the user through ShowCreateNewLabelPopUp if the label has
 * content. A scalable change with different part geometry asks whether to keep and scale that
 * content. Any other change is applied in place, one setting at a time, to the LabelDesignFile
 * singleton, the editor surface and the saved app settings. Applying changes then dismisses the
 * setup view and schedules a delayed zoom-to-fit on the main thread.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages.SetupPages;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using CymeNia.Logging;
using AppDefaults = BelneNor.Models.AppDefaults;
using StringExtensions = BelneNor.ExtensionMethods.StringExtensions;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// Runs when the user confirms label setup. If the part info or current settings are missing it
    /// returns at once, and the setup view stays open because DismissLabelSetup is never reached.
    /// </summary>
    private async Task OnLabelSetupDone(LabelSetupView labelSetupView)
    {
        // Later steps change this local part info and write it back to
        // LabelDesignFile.Instance.PartInfo and into the "PartInfo" header entry.
        var partInfo = LabelDesignFile.Instance.PartInfo;
        
        // anyChanges decides whether settings are saved and a design-changed message is sent at
        // the end.
        var anyChanges = false;
        // colorChanges is set only by a YNumber or orientation change, and gates the template
        // orientation and preprinted image refresh.
        var colorChanges = false;
        // This is recorded before the null check, so it is set even when the method returns early.
        _yNumberFromLoadedSupplyChanged = labelSetupView.Model.YNumber;
        
        if (partInfo == null || CurrentSettingsModel == null)
        {
            return;
        }

        // Sorts the edit into Breaking, Scalable or neither; each of the first two has its own
        // path and returns early.
        var modelChangeType = CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(labelSetupView.Model);
        // In graphic mode, content means any non-container entity that is not a frame or
        // preprinted graphic. Otherwise it means any rich text entity whose text is not the empty
        // string.
        var labelHasContents = IsGraphicMode
            ? LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(e => !e.IsFrame() && !e.IsPreprintedGraphic())
            : !IsGraphicMode && LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(r => r is RichTextEntity { Value.Text: not "" });
        // A breaking change cannot keep the current design. It goes through the popup when there
        // is something to lose, and straight to a rebuild otherwise.
        if (modelChangeType == AppDefaults.ModelChangeType.Breaking)
        {
            if (labelHasContents)
            {
                // Uses the popup defaults: the setup page is closed, and Discard is offered but
                // Scale is not. The button the user picks, not this method, dismisses setup and
                // runs Cleanup.
                await ShowCreateNewLabelPopUp(StringExtensions.Localize("CreateNewLabel_Title"),
                    StringExtensions.Localize("CreateNewLabel_Message"), labelSetupView.Model,
                    labelSetupView.FrameType, labelSetupView.FrameWidth, labelSetupView.IsFramePrint, labelSetupView.IsFrameCut, labelSetupView.Cleanup);
                CheckIfShouldShowThumbnails(LabelDesignFile.Instance);
                return;
            }
            
            // With nothing to lose, the new model is adopted and the label recreated before the
            // settings are saved, so the saved defaults match the rebuilt label.
            CurrentSettingsModel = labelSetupView.Model;
            await CreateNewLabel(CurrentSettingsModel, labelSetupView.FrameType, labelSetupView.FrameWidth, false, labelSetupView.IsFramePrint, labelSetupView.IsFrameCut);
            RibbonFooter?.Refresh();
            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
            labelSetupView.Cleanup();
            await DismissLabelSetup();
            // The zoom waits 500 ms and is marshalled back to the main thread because the
            // continuation is not guaranteed to run there. SafeFireAndForget keeps this method
            // from waiting on it.
            EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
            Task.Delay(500).ContinueWith(_ =>
            {
                MainThread.BeginInvokeOnMainThread(OnZoomToFit);
            }).SafeFireAndForget();
            CheckIfShouldShowThumbnails(LabelDesignFile.Instance);
            return;
        }
        
        // A scalable change keeps the content but may need to resize it to the new part.
        if (modelChangeType == AppDefaults.ModelChangeType.Scalable)
        {
            var fromYNumber = CurrentSettingsModel.YNumber;
            var toYNumber  = labelSetupView.Model.YNumber;
            // Geometry is compared by the old and new YNumber, not by the length fields of the
            // models.
            var anyGeometryChanged = DefaultSettingsBaseModel.ArePartGeometriesDifferent(fromYNumber, toYNumber);
            // The user is asked only when content exists and the geometry differs. The popup call
            // enables the Keep and Scale button, along with closing the page and offering Discard.
            if (labelHasContents && anyGeometryChanged)
            {
                await ShowCreateNewLabelPopUp(StringExtensions.Localize("KeepAndScaleExistingContent_Title"),
                    StringExtensions.Localize("KeepAndScaleExistingContent_UserPickedSupply_TitleMessage"), labelSetupView.Model,
                    labelSetupView.FrameType, labelSetupView.FrameWidth, labelSetupView.IsFramePrint, labelSetupView.IsFrameCut, labelSetupView.Cleanup, true, true, true);
            }
            else
            {
                // Nothing needs confirming here, so setup is dismissed first and the existing
                // objects are scaled to the new part. False marks this as a user-picked supply,
                // not a printer-reported part change.
                await DismissLabelSetup();
                CreateNewLabelAndScaleExistingObjects(labelSetupView.Model, labelSetupView.FrameType, labelSetupView.FrameWidth, labelSetupView.IsFramePrint, labelSetupView.IsFrameCut, false);
            }
            
            CheckIfShouldShowThumbnails(LabelDesignFile.Instance);
            return;
        }
        
        // Changes that do not break and do not rescale
        
        labelSetupView.Cleanup();
        // From here on each setting is compared and applied in place. fitToContentChanged becomes
        // true only when FitToContent is turned off, and is passed to the out-of-zone check near
        // the end.
        var fitToContentChanged = false;
        
        // YNumber Changed
        if (CurrentSettingsModel.YNumber != labelSetupView.Model.YNumber)
        {
            // A new supply changes the tape background, so the later template and preprinted image
            // refresh is also needed.
            anyChanges = true;
            colorChanges = true;
            CurrentSettingsModel.YNumber = labelSetupView.Model.YNumber;
            
            LabelDesignFile.Instance.PartInfo.DefaultYNumber = CurrentSettingsModel.YNumber;
            
            // When the parts database has no tape color for this YNumber, the current background
            // color is kept.
            var tapecolor = Common.GetPartsDb().GetTapeColorByYNumber(CurrentSettingsModel.YNumber)?.Color;
            if (tapecolor != null)
            {
                LabelDesignFile.Instance.UdfDesign.FirstSide.BackColor = tapecolor.Value;
            }

            // Redraws the label with the updated design and part info.
            EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
        }

        // RibbonColor Changed
        if (CurrentSettingsModel.RibbonColor != labelSetupView.Model.RibbonColor)
        {
            // A ribbon color change sets the default fore and back colors for new entities and
            // recolors all existing objects. It then refreshes the shapes and remembers the color
            // for the selected printer.
            anyChanges = true;
            CurrentSettingsModel.RibbonColor = labelSetupView.Model.RibbonColor;
            LabelDesignFile.Instance.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;

            EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.ForeColor =
                CurrentSettingsModel.RibbonColor;
            EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.BackColor =
                CurrentSettingsModel.RibbonColor;
            EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign,
                                                  CurrentSettingsModel.RibbonColor, null, true);
            //refresh selected label to display new ribbon color
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
            
            // The printer name may be null when no printer is selected; the color is still passed
            // to the manager.
            LastUsedRibbonPerPrinterAppSettingsManager.SetLastUsedRibbonColorForPrinter(CurrentSettingsModel.RibbonColor.ToMauiColor(), AppSettings.SelectedPrinterInformation?.Name);
        }

        // Something as to do with LabelLength changed
        if (CurrentSettingsModel.LabelLength != labelSetupView.Model.LabelLength ||
            CurrentSettingsModel.FitToContent != labelSetupView.Model.FitToContent)
        {
            // If FitToContent stays on and only the length differs, this block does nothing beyond
            // marking anyChanges.
            anyChanges = true;

            // FitToContent Or Length Changed
            if (CurrentSettingsModel.FitToContent != labelSetupView.Model.FitToContent)
            {
                // Turning FitToContent on enables auto-resizing and gives the selected label an
                // override length if it has none.
                CurrentSettingsModel.FitToContent = labelSetupView.Model.FitToContent;

                if (CurrentSettingsModel.FitToContent)
                {
                    CurrentSettingsModel.LabelLength = labelSetupView.Model.LabelLength;
                    EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = CurrentSettingsModel.FitToContent;
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                    
                    var overrideLabelLength = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber).OverrideLabelLength;
                    if (overrideLabelLength == null)
                    {
                        // The seed is the part page length scaled by 10000, so a LabelPageLength
                        // of 2.5 gives 25000.
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber).OverrideLabelLength =
                            (int)(LabelDesignFile.Instance.PartInfo.LabelPageLength * 10000);
                    }
                    
                    // Line mode rebuilds the label for the part and resets it to the new length,
                    // scaled the same way: 1.25 becomes 12500. Other modes resize the contents and
                    // redraw any frame.
                    if (EditorControlInstance.EditorSurfaceInstance.IsLineMode)
                    {
                        
                        EditorControlInstance.EditorSurfaceInstance.UpdateLineModeLabelForPartChange(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
                        EditorControlInstance.EditorSurfaceInstance.ResetPartToAutoSizeLength((int)(labelSetupView.Model.LabelLength * 10000));
                        
                    }
                    else
                    {
                        EditorControlInstance.EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();
                        if (EditorControlInstance.EditorSurfaceInstance.Frame != null)
                        {
                            EditorControlInstance.EditorSurfaceInstance.UpdateFrame();
                        }
                    }
                }
                else
                {
                    // Turning FitToContent off is handled by the fixed-length block below, which
                    // runs because FitToContent is now false.
                    fitToContentChanged = true;
                }
            }

            // Runs both when FitToContent has just been turned off and when only the length
            // changed with it off.
            if (!CurrentSettingsModel.FitToContent)
            {
                CurrentSettingsModel.LabelLength = labelSetupView.Model.LabelLength;
                AppSettings.SavedContinuousLabelLength = labelSetupView.Model.LabelLength;
                EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;
                // Clearing every override makes all regions follow the fixed part height set
                // below.
                foreach (var region in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
                {
                    region.OverrideLabelLength = null;
                }

                if (partInfo.IsContinuous)
                {
                    // The unprintable top margin is subtracted once when no trailer is printed,
                    // either through the global setting or for landscape wiremark mode, and twice
                    // otherwise.
                    var valueToSubtract = AppSettings.DontPrintTrailerKey || (labelSetupView.Model.IsWiremarkMode &&
                                          labelSetupView.Model.Orientation == LabelOutputOrientation.Landscape)
                        ? 1
                        : 2;

                    // For example, if the length converts to 30000 and UnPrintableTop is 500, the
                    // height is 29000 with the trailer and 29500 without it.
                    partInfo.Height = labelSetupView.Model.LabelLength.PartDimensionInTenThousandths() -
                                           (partInfo.UnPrintableTop * valueToSubtract);
                    // Every zone takes the full part height, so zones keep matching the new
                    // length.
                    foreach (var zone in partInfo.Zones)
                    {
                        zone.Height = partInfo.Height;
                    }
                }

                LabelDesignFile.Instance.PartInfo = partInfo;

                EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
                // The frame is redrawn after UpdateLabel so it matches the new size.
                if (EditorControlInstance.EditorSurfaceInstance.Frame != null)
                {
                    EditorControlInstance.EditorSurfaceInstance.UpdateFrame();
                }
            }
        }


        // Was A Frame Component Changed
        if (EditorControlInstance.EditorSurfaceInstance.Frame != labelSetupView.FrameType ||
            EditorControlInstance.EditorSurfaceInstance.FrameWidth != labelSetupView.FrameWidth ||
            EditorControlInstance.EditorSurfaceInstance.IsFrameCut != labelSetupView.IsFrameCut ||
            EditorControlInstance.EditorSurfaceInstance.IsFramePrint != labelSetupView.IsFramePrint
           )
        {
            // If any of the four frame settings differ, all four are copied to the surface
            // together.
            anyChanges = true;
            EditorControlInstance.EditorSurfaceInstance.Frame = labelSetupView.FrameType;
            EditorControlInstance.EditorSurfaceInstance.FrameWidth = labelSetupView.FrameWidth;
            EditorControlInstance.EditorSurfaceInstance.IsFrameCut = labelSetupView.IsFrameCut;
            EditorControlInstance.EditorSurfaceInstance.IsFramePrint = labelSetupView.IsFramePrint;
            
            // Stored as type, width, print, cut joined by commas; this order differs from the
            // order of the comparison above. A null frame type gives an empty first field.
            LabelDesignFile.Instance.Frame = EditorControlInstance.EditorSurfaceInstance.Frame +
                                             "," + EditorControlInstance.EditorSurfaceInstance.FrameWidth +
                                             "," + EditorControlInstance.EditorSurfaceInstance.IsFramePrint +
                                             "," + EditorControlInstance.EditorSurfaceInstance.IsFrameCut;
            if (EditorControlInstance.EditorSurfaceInstance.Frame != null)
            {
                // Analytics is logged only when a frame type is set, not when the frame is
                // removed.
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    var differences = $"Frame Type: {EditorControlInstance.EditorSurfaceInstance.Frame} " +
                                      $"{EditorControlInstance.EditorSurfaceInstance.FrameWidth} " +
                                      $"{EditorControlInstance.EditorSurfaceInstance.IsFramePrint} " +
                                      $"{EditorControlInstance.EditorSurfaceInstance.IsFrameCut}";
                    Common.Analytics?.LogEvent("Editing", "Frame", differences);
                });
            }
        }

        // Something as to do with orientation or wire marker mode changed
        LabelDesignFile.Instance.PartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey ||
                                                             (labelSetupView.Model.IsWiremarkMode &&
                                                              labelSetupView.Model.Orientation ==
                                                              LabelOutputOrientation.Landscape);

        // The DontPrintTrailer flag just above is recomputed on every confirm, changed or not,
        // using the same rule as the continuous height calculation.
        if (CurrentSettingsModel.Orientation != labelSetupView.Model.Orientation)
        {
            anyChanges = true;
            colorChanges = true;
            CurrentSettingsModel.Orientation = labelSetupView.Model.Orientation;
            // The new orientation goes into the part info and is written back before
            // OnOrientationChanged and the label redraw use it.
            partInfo.OutputOrientation = CurrentSettingsModel.Orientation;

            LabelDesignFile.Instance.PartInfo = partInfo;
            OnOrientationChanged();

            //refresh grapic frame for correct positioning and frame size
            if (CurrentSettingsModel.IsGraphicMode)
            {
                // In graphic mode the frame is redrawn so its position and size match the new
                // orientation.
                EditorControlInstance.EditorSurfaceInstance.UpdateFrame();
            }

            EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
        }

        // Switching wiremark mode toggles every zone container entity in all regions. The
        // selection is cleared after the shapes are rebuilt.
        if (CurrentSettingsModel.IsWiremarkMode != labelSetupView.Model.IsWiremarkMode)
        {
            anyChanges = true;
            CurrentSettingsModel.IsWiremarkMode = labelSetupView.Model.IsWiremarkMode;
            var zoneContainerEntities = LabelDesignFile.Instance.UdfDesign.Regions
                .SelectMany(r => r.LabelEntities.OfType<ZoneContainerEntity>()).ToList();
            
            EditorControlInstance.EditorSurfaceInstance.ToggleWireMarkMode(zoneContainerEntities);
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
        }

        if (colorChanges)
        {
            // Template page orientation is set to the opposite of the output orientation: Portrait
            // output gives a Landscape page, and any other value gives Portrait.
            foreach (var templateRegions in LabelDesignFile.Instance.UdfDesign.TemplateRegions)
            {
                templateRegions.PageProperties.PageOrientation = CurrentSettingsModel.Orientation == LabelOutputOrientation.Portrait
                    ? PageOrientation.Landscape : PageOrientation.Portrait;
            } 
            
            // Only when the preprinted image actually changes is the label redrawn, a
            // design-changed message sent for the selected label and its shapes refreshed.
            if (EditorSurface.UpdatePreprintedImage(LabelDesignFile.Instance.UdfDesign, PrePrintImageHelper.GetPrePrintImageFullPath(CurrentSettingsModel.YNumber)))
            {
                EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber));
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel
                    .RefreshLabelShapes();
            }
        }


        if (anyChanges)
        {
            // The part info is serialised into the header so the saved file carries the new part.
            // A message with -1, rather than a label number, then announces the change, and
            // LabelDimensions is raised for the bindings.
            LabelDesignFile.Instance.HeaderData["PartInfo"] = partInfo.GetBasicDataXmlString();
            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            OnPropertyChanged(nameof(LabelDimensions));
        }

        // Runs even when nothing changed, passing -1 and whether FitToContent was turned off.
        CheckLabelsForOutOfZoneErrors(-1, fitToContentChanged);
        
        // Same dismiss and delayed zoom-to-fit sequence as the breaking path.
        await DismissLabelSetup();
        EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
        Task.Delay(500).ContinueWith(_ =>
        {
            MainThread.BeginInvokeOnMainThread(
                () =>
                {
                    OnZoomToFit();
                });
        }).SafeFireAndForget();
        
        // The pending line-mode request is cleared before the timer is started, so it runs only
        // once. Returning false stops the timer after its first 25 ms tick.
        if(!IsGraphicMode && _showLineModeEditModeAfterIncompatibleSupply)
        {
            _showLineModeEditModeAfterIncompatibleSupply = false;
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(25), () => 
            {
                ShowEditMode();
                return false;
            });
        }
        
        CheckIfShouldShowThumbnails(LabelDesignFile.Instance);
    }
    
    
     /// <summary>
     /// Discarding runs the page cleanup and pops it, leaving CurrentSettingsModel and the design
     /// untouched.
     /// </summary>
     private Task OnLabelSetupDiscardChanges(LabelSetupPage labelSetupPage)
     {
         labelSetupPage.Cleanup();
         return Common.CustomNavigation.PopAsync();
     }

     /// <summary>
     /// Pull the Rich Text Entities from the label entities
     /// This allows us to keep the Tags on the entities as well as any other changes to the Tags
     /// </summary>
     /// <returns> First return value is a list of the Rich Text Documents, second return value is the last editted Rich Text Entity </returns>
     private static (List<RichTextDocument>, RichTextEntity) GetPatchPanelEntitiesForRebuildingLabel(
         LabelContent labelContent)
     {
         // The documents are collected in entity order. Non-rich-text entities are skipped, and a
         // null labelContent gives an empty list and a null entity.
         List<RichTextDocument> entities = [];
         RichTextEntity lastEditedEntity = null;

         if (labelContent != null)
         {
             foreach (var entity in labelContent.LabelEntities)
             {
                 if (entity is not RichTextEntity richTextEntity)
                 {
                     continue;
                 }
                 
                 entities.Add(richTextEntity.Value);
                 // ??= assigns only while the value is null, so this holds a clone of the first
                 // rich text entity found.
                 lastEditedEntity ??= entity.Clone() as RichTextEntity;
             }
         }

         return (entities, lastEditedEntity);
     }

     /// <summary>
     /// Builds and opens a popup whose buttons carry out the user's choice. Each action closes the
     /// popup first, then dismisses setup if closeCurrentPage is set, and then runs
     /// closeConfigPageAction before any work of its own.
     /// </summary>
     private async Task ShowCreateNewLabelPopUp(
        string title,
        string detailedMessage,
        DefaultSettingsBaseModel model,
        FrameTypes? frameType,
        double frameWidth,
        bool isFramePrint,
        bool isFrameCut,
        Action closeConfigPageAction = null,
        bool closeCurrentPage = true,
        bool showDiscardChangesButton = true,
        bool showScaleToNewLabelButton = false,
        bool isShowingDueToPartChangeInPrinter = false
    )
    {
        var messageViewModel =
                new MultiButtonPopupMessageViewModel
                {
                    TitleText = title,
                    MessageText = detailedMessage
                };

            // Starts as New then Cancel. Discard is inserted at index 1 and Scale at index 0, so
            // with both the order is Scale, New, Discard, Cancel.
            var buttons = new ObservableCollection<MultiButtonPopupMessageButtonItem>
            {
                new()
                {
                    // New Label takes the OK style unless the Scale button is shown; in that case
                    // Scale takes it.
                    Text = StringExtensions.Localize("CreateNewLabel_NewLabel"),
                    AutomationId = "CreateNewLabelButton",
                    Style = showScaleToNewLabelButton ? Application.Current.Resources["DarkModalCancelButtonStyle"] as Style : Application.Current.Resources["DarkModalOkButtonStyle"] as Style,
                    Command = new AsyncCommand(async () =>
                    {
                        await Common.CustomNavigation.ClosePopupAsync();
                        if (closeCurrentPage)
                        {
                            await DismissLabelSetup();
                        }
                        
                        closeConfigPageAction?.Invoke();
                        // The rebuild runs only after the popup and the setup page are closed.
                        await CreateNewLabelAfterBreakingChangeAsync(model, frameType, frameWidth, isFramePrint, isFrameCut);
                    },
                        onException: exception =>
                            CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), exception,
                                "Error when tapping create new label option."))
                },
                new()
                {
                    Text = StringExtensions.Localize("CANCEL"),
                    AutomationId = "CancelButton",
                    Style = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style,
                    Command = new AsyncCommand(async () => { await Common.CustomNavigation.ClosePopupAsync(); },
                        onException: exception =>
                            CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), exception,
                                "Error when tapping cancel on create new label popup."))
                }
            };

            if (showDiscardChangesButton)
            {
                // Discard only closes the popup and setup and runs the cleanup action; the label
                // is left unchanged.
                buttons.Insert(1, new MultiButtonPopupMessageButtonItem
                {
                    Text = StringExtensions.Localize("CreateNewLabel_DiscardChanges"),
                    AutomationId = "DiscardChangesButton",
                    Style = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style,
                    Command = new AsyncCommand(async () =>
                    {
                        await Common.CustomNavigation.ClosePopupAsync();

                        if (closeCurrentPage)
                        {
                            await DismissLabelSetup();
                        }
                        closeConfigPageAction?.Invoke();
                    },
                        onException: exception =>
                            CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), exception,
                                "Error when tapping create new label option."))
                });
            }

            if(showScaleToNewLabelButton)
            {
                buttons.Insert(0, new MultiButtonPopupMessageButtonItem
                {
                    Text = StringExtensions.Localize("CreateNewLabel_KeepAndScaleExistingContent"),
                    AutomationId = "KeepAndScaleExistingButton",
                    Style = Application.Current.Resources["DarkModalOkButtonStyle"] as Style,
                    Command = new AsyncCommand(async () =>
                    {
                        await Common.CustomNavigation.ClosePopupAsync();
                        if (closeCurrentPage)
                        {
                            await DismissLabelSetup();
                        }

                        closeConfigPageAction?.Invoke();
                        // The printer's ribbon color is used only when the popup was raised by a
                        // part change reported by the printer; otherwise null is passed.
                        System.Drawing.Color? printerRibbonColor = null;
                        if (isShowingDueToPartChangeInPrinter)
                        {
                            printerRibbonColor = _printerStatusView.ViewModel.RibbonColor.ToCymeNiaColor();
                        }
                        CreateNewLabelAndScaleExistingObjects(model, frameType, frameWidth, isFramePrint, isFrameCut, isShowingDueToPartChangeInPrinter, printerRibbonColor);
                    },
                        onException: exception =>
                            CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), exception,
                                "Error when tapping create new label option."))
                });
            }

            messageViewModel.ButtonItems = buttons;

            Popup popup = new MultiButtonPopupMessage(messageViewModel);

            // Opens the popup with 20 horizontal and 30 vertical padding.
            var popupPadding = new Thickness(20, 30);
            await Common.CustomNavigation.OpenPopup(popup, popupPadding);
    }
}

/*
 * Applies the choices made in the label setup view to the open label design and closes the setup
 * view; it also starts a print, connecting to a printer first when needed.
 * SetupSettingsForNewLabel compares the current settings model with the setup view's model and
 * takes one of three paths. A breaking change rebuilds the label, asking first if the design has
 * user content; a scalable change rebuilds the label and scales the existing objects. Any other
 * change patches LabelDesignFile.Instance, CurrentSettingsModel and the editor surface field by
 * field, and flags collected along the way decide what is reloaded, saved and broadcast.
 * OnPrintStart uses an interlocked flag so that print starts cannot overlap.
 */
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Services;
using CommunityToolkit.Mvvm.Input;
using PE.LabelEditor.Mobile;
using Microsoft.Maui.Controls;
using BelneNor.PartialViews.LabelSetupViews;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Enums;
using BelneNor.Helpers;
using BelneNor.ExtensionMethods;
using Common = CymeNia.Common;
using Microsoft.Maui.Dispatching;
using CymeNia.LabelPartsDB;
using Microsoft.Maui.ApplicationModel;
using CymeNia.Common.ExtensionMethods;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using PE.LabelEditor.Mobile.Messages;
using CommunityToolkit.Mvvm.Messaging;
using PE.LabelEditor.Mobile.ExtensionMethods;
using BelneNor.Models.AppDefaults.Helpers;
using CommunityToolkit.Mvvm.Input;
using BelneNor.Models.AppDefaults.Helpers;
using OrientationChange = BelneNor.Models.AppDefaults.Helpers.LastUsedOrientationAppSettingsManager.OrientationChange;
using Microsoft.Maui.Devices;
using UPK.Core.Enums;
using SaveState = BelneNor.Enums.SaveState;
using BelneNor.BaseClasses;
using AsyncAwaitBestPractices;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// Every path that gets past the null guard ends in one of three ways: the label is recreated,
    /// a popup is shown that takes the decision, or the setup view is dismissed after the changes
    /// are applied in place.
    /// </summary>
    private async Task SetupSettingsForNewLabel(LabelSetupView labelSetupView)
    {
        // Captured before any change is made; the in-place path edits this part info and assigns
        // it back to LabelDesignFile.Instance.PartInfo.
        var labelPartInfo = LabelDesignFile.Instance.PartInfo;

        // wasLabelChanged gates saving the settings, rewriting the PartInfo header and
        // broadcasting the change. doesDesignNeedReload is set only when the part or the
        // orientation changes, and it gates the page orientation and preprinted image refresh.
        var wasLabelChanged = false;
        var doesDesignNeedReload = false;
        // This is set before the null guard, so the field holds the setup view's YNumber even when
        // the method returns early.
        _yNumberFromLoadedSupplyChanged = labelSetupView.Model.YNumber;

        // With no part info or settings model nothing is applied: the setup view stays open and
        // the thumbnail check is skipped.
        if (labelPartInfo == null || CurrentSettingsModel is null)
            return;

        var modelChangeType = CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(labelSetupView.Model);

        // Only the first side is inspected. In graphic mode, any non-container entity that is
        // neither a frame nor a preprinted graphic counts as content. Otherwise only rich text
        // with non-empty text counts, so a line-mode label whose rich text entities are all empty
        // is treated as having no content.
        var hasUserContent = CurrentSettingsModel.IsGraphicMode
            ? LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(e => !e.IsFrame() && !e.IsPreprintedGraphic())
            : LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(r => r is RichTextEntity richText && richText.Value.Text != string.Empty);

        if (modelChangeType == ModelChangeType.Breaking)
        {
            //continue creating new label design only when
            //there is not meaningful content, otherwise ask the user if they want to create a new label or keep the modifications they had on the existing label design
            if (!hasUserContent)
            {
                // The model is replaced before CreateNewLabel so that the recreated label and the
                // later save both use the new settings.
                CurrentSettingsModel = labelSetupView.Model;
                // The label is recreated without clearing the previous template and without
                // resetting pages.
                await CreateNewLabel(
                    CurrentSettingsModel, 
                    labelSetupView.FrameType, 
                    labelSetupView.FrameWidth, 
                    isClearingTemplateFromPreviousLabel: false,
                    isFramePrint: labelSetupView.IsFramePrint,
                    isFrameCut: labelSetupView.IsFrameCut, 
                    shouldResetPages: false
                );
                
                RibbonFooter?.Refresh();

                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

                // Cleanup runs before the view is dismissed, matching the order used on the
                // in-place path.
                labelSetupView.Cleanup();

                await DismissLabelSetup();
                // CanZoomToFit is enabled first so that the zoom-to-fit, which runs on the main
                // thread about 500 ms later, is allowed to act; the delay task is fire-and-forget,
                // so errors are not awaited here.
                EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                Task.Delay(500).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(OnZoomToFit))
                    .SafeFireAndForget();
            }
            else
            {
                // CurrentSettingsModel is left unchanged here. The popup receives the new model,
                // the frame options and Cleanup as a callback, so whether a new label is made is
                // decided there.
                await ShowCreateNewLabelPopUp(
                    "CreateNewLabel_Title".Localize(), 
                    "CreateNewLabel_Message".Localize(), 
                    labelSetupView.Model, 
                    labelSetupView.FrameType, 
                    labelSetupView.FrameWidth, 
                    labelSetupView.IsFramePrint, 
                    labelSetupView.IsFrameCut,
                    labelSetupView.Cleanup, 
                    shouldCreateNewLabel: true, 
                    shouldClearLabelTemplate: true
                );
            }
        }
        else if (modelChangeType == ModelChangeType.Scalable)
        {
            // The user is only asked when both conditions hold: there is content to lose and the
            // old and new parts have different geometry. In every other scalable case the label is
            // rebuilt with scaling straight away.
            var partWasDifferent = DefaultSettingsBaseModel.ArePartGeometriesDifferent(CurrentSettingsModel.YNumber, labelSetupView.Model.YNumber);

            if (hasUserContent && partWasDifferent)
            {
                await ShowCreateNewLabelPopUp(
                    "KeepAndScaleExistingContent_Title".Localize(), 
                    "KeepAndScaleExistingContent_UserPickedSupply_TitleMessage".Localize(),
                    labelSetupView.Model, 
                    labelSetupView.FrameType, 
                    labelSetupView.FrameWidth, 
                    labelSetupView.IsFramePrint, 
                    labelSetupView.IsFrameCut, 
                    labelSetupView.Cleanup,
                    shouldCreateNewLabel: true, 
                    shouldClearLabelTemplate: true, 
                    isPartChanged: true
                );
            }
            else
            {
                // The setup view is dismissed before scaling starts on this branch, whereas the
                // popup branch leaves dismissal to the popup.
                await DismissLabelSetup();
                CreateNewLabelAndScaleExistingObjects(
                    labelSetupView.Model, 
                    labelSetupView.FrameType,
                    labelSetupView.FrameWidth, 
                    labelSetupView.IsFramePrint, 
                    labelSetupView.IsFrameCut
                );
            }
        }
        else
        {
            // This is set only when fit-to-content is turned off. It makes the out-of-zone check
            // at the end refresh all labels.
            var needsRescaling = false;

            labelSetupView.Cleanup();

            // A part change marks the design for reload. It updates the settings model, the part
            // info default and the first side's background to the part's tape color. The
            // background is left as it is when the parts database returns no color for the
            // YNumber.
            if (CurrentSettingsModel.YNumber != labelSetupView.Model.YNumber)
            {
                doesDesignNeedReload = wasLabelChanged = true;
                CurrentSettingsModel.YNumber = labelSetupView.Model.YNumber;
                LabelDesignFile.Instance.PartInfo.DefaultYNumber = CurrentSettingsModel.YNumber;

                var tapeColor = Common.GetPartsDb().GetTapeColorByYNumber(CurrentSettingsModel.YNumber)?.Color;
                if (tapeColor.HasValue)
                {
                    LabelDesignFile.Instance.UdfDesign.FirstSide.BackColor = tapeColor.Value;
                }

                EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
            }

            // A ribbon color change updates the default fore and back colors for new objects and
            // recolors every existing object. It also remembers the color for the selected
            // printer's name, which is passed as null when no printer information is set.
            if (CurrentSettingsModel.RibbonColor != labelSetupView.Model.RibbonColor)
            {
                wasLabelChanged = true;
                CurrentSettingsModel.RibbonColor = labelSetupView.Model.RibbonColor;
                LabelDesignFile.Instance.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;
                EditorControlInstance.EditorSurfaceInstance
                                     .GetDefaultProperties()
                                     .LabelEntityProperties
                                     .ForeColor = CurrentSettingsModel.RibbonColor;
                EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.BackColor =
                    CurrentSettingsModel.RibbonColor;
                EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign, CurrentSettingsModel.RibbonColor);
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

                LastUsedRibbonPerPrinterAppSettingsManager.SetLastUsedRibbonColorForPrinter(CurrentSettingsModel.RibbonColor.ToMauiColor(), AppSettings.SelectedPrinterInformation?.Name);
            }

            // This is entered when either the length or the fit-to-content flag differs. A
            // fit-to-content change is handled first, and the fixed-length block below then runs
            // whenever fit-to-content is off.
            if (CurrentSettingsModel.LabelLength != labelSetupView.Model.LabelLength || 
                CurrentSettingsModel.FitToContent != labelSetupView.Model.FitToContent)
            {
                //Size of the label has changed.
                wasLabelChanged = true;

                if (CurrentSettingsModel.FitToContent != labelSetupView.Model.FitToContent)
                {
                    CurrentSettingsModel.FitToContent = labelSetupView.Model.FitToContent;

                    // Turning fit-to-content on lets the surface resize the label automatically.
                    // It gives the selected label an override length if it has none, then resizes
                    // through line mode or through the continuous-content path.
                    if (CurrentSettingsModel.FitToContent)
                    {
                        CurrentSettingsModel.LabelLength = labelSetupView.Model.LabelLength;
                        EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = CurrentSettingsModel.FitToContent;
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

                        if (!EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber).OverrideLabelLength.HasValue)
                        {
                            // The page length is multiplied by 10000 and truncated to int, so a
                            // page length of 2.5 gives an override of 25000.
                            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber).OverrideLabelLength = (int)(LabelDesignFile.Instance.PartInfo.LabelPageLength * 10000);
                        }

                        if (EditorControlInstance.EditorSurfaceInstance.IsLineMode)
                        {
                            EditorControlInstance.EditorSurfaceInstance.UpdateLineModeLabelForPartChange(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
                            // In line mode the reset length comes from the setup view's
                            // LabelLength scaled the same way, not from the part's page length.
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
                        // Turning fit-to-content off does no resizing here; the fixed-length block
                        // below applies the length and the final check refreshes every label.
                        needsRescaling = true;
                    }
                }
                
                // This also runs when fit-to-content was already off and only the length changed.
                // The new length is then stored in the settings model and in the saved continuous
                // length.
                if (!CurrentSettingsModel.FitToContent)
                {
                    CurrentSettingsModel.LabelLength = labelSetupView.Model.LabelLength;
                    AppSettings.SavedContinuousLabelLength = labelSetupView.Model.LabelLength;

                    EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;

                    // Overrides are cleared on every first-side label so that all of them fall
                    // back to the fixed part length.
                    foreach (var labelContent in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
                        labelContent.OverrideLabelLength = null;

                    if (labelPartInfo.IsContinuous)
                    {
                        //If we are dont printing the trailer then Preview will run twice. first to the max, second for the trailer trim. from the max Length
                        var totalRunsThroughPrintHeadForThePrintpass = AppSettings.DontPrintTrailerKey || labelSetupView.Model is { IsWiremarkMode: true, Orientation: LabelOutputOrientation.Horizontal }
                            ? 1
                            : 2;

                        // The unprintable top margin is subtracted once per pass through the print
                        // head. For example, with a converted length of 20000 and UnPrintableTop
                        // of 500, two passes give a height of 19000 and one pass gives 19500.
                        labelPartInfo.Height = labelSetupView.Model.LabelLength.PartDimensionInTenThousandths() 
                                               - labelPartInfo.UnPrintableTop * totalRunsThroughPrintHeadForThePrintpass;

                        // Every zone is given the new part height so the zones keep the label's
                        // full length.
                        foreach (var zone in labelPartInfo.Zones)
                        {
                            zone.Height = labelPartInfo.Height;
                        }
                    }

                    LabelDesignFile.Instance.PartInfo = labelPartInfo;
                    EditorControlInstance.UpdateLabel(
                        LabelDesignFile.Instance.UdfDesign, 
                        LabelDesignFile.Instance.PartInfo
                    );
                    
                    if (EditorControlInstance.EditorSurfaceInstance.Frame != null)
                    {
                        EditorControlInstance.EditorSurfaceInstance.UpdateFrame();
                    }
                }
            }
            
            // A change to any one of the four frame properties copies all four onto the editor
            // surface.
            if (EditorControlInstance.EditorSurfaceInstance.Frame != labelSetupView.FrameType ||
                EditorControlInstance.EditorSurfaceInstance.FrameWidth != labelSetupView.FrameWidth ||
                EditorControlInstance.EditorSurfaceInstance.IsFrameCut != labelSetupView.IsFrameCut ||
                EditorControlInstance.EditorSurfaceInstance.IsFramePrint != labelSetupView.IsFramePrint)
            {
                wasLabelChanged = true;
                EditorControlInstance.EditorSurfaceInstance.Frame = labelSetupView.FrameType;
                EditorControlInstance.EditorSurfaceInstance.FrameWidth = labelSetupView.FrameWidth;
                EditorControlInstance.EditorSurfaceInstance.IsFrameCut = labelSetupView.IsFrameCut;
                EditorControlInstance.EditorSurfaceInstance.IsFramePrint = labelSetupView.IsFramePrint;
                
                // The frame is stored as one comma-joined string in the order type, width, print
                // flag, cut flag. This order differs from the comparison above, so any code that
                // reads it back must follow the order used here.
                LabelDesignFile.Instance.Frame = EditorControlInstance.EditorSurfaceInstance.Frame + "," 
                                                                                                  + EditorControlInstance.EditorSurfaceInstance.FrameWidth + ","
                                                                                                  + EditorControlInstance.EditorSurfaceInstance.IsFramePrint + ","
                                                                                                  + EditorControlInstance.EditorSurfaceInstance.IsFrameCut;

                // Analytics are logged only when a frame is set, so removing a frame is not
                // logged.
                if (EditorControlInstance.EditorSurfaceInstance.Frame!=null) 
                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
		                Common.Analytics?.LogEvent("Editing", "Frame", $"Frame Type: {EditorControlInstance.EditorSurfaceInstance.Frame} {EditorControlInstance.EditorSurfaceInstance.FrameWidth} {EditorControlInstance.EditorSurfaceInstance.IsFramePrint} {EditorControlInstance.EditorSurfaceInstance.IsFrameCut}");
                    });
            }

            //If we are dont printing the trailer then Preview will run twice. first to the max, second for the trailer trim. from the max Length
            LabelDesignFile.Instance.PartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey ||
                                                                 labelSetupView.Model is { IsWiremarkMode: true, Orientation: LabelOutputOrientation.Horizontal };
            
            // An orientation change marks the design for reload. OnOrientationChanged runs before
            // the label is updated, and in graphic mode the frame is redrawn for the new
            // orientation.
            if (CurrentSettingsModel.Orientation != labelSetupView.Model.Orientation)
            {
                doesDesignNeedReload = wasLabelChanged = true;
                CurrentSettingsModel.Orientation = labelSetupView.Model.Orientation;
                labelPartInfo.OutputOrientation = CurrentSettingsModel.Orientation;
                LabelDesignFile.Instance.PartInfo = labelPartInfo;
                
                OnOrientationChanged();

                if (CurrentSettingsModel.IsGraphicMode)
                    EditorControlInstance.EditorSurfaceInstance.UpdateFrame();

                EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
            }

            // Wiremark mode is toggled using the zone containers from all regions, not only the
            // first side. The selection is then cleared.
            if (CurrentSettingsModel.IsWiremarkMode != labelSetupView.Model.IsWiremarkMode)
            {
                wasLabelChanged = true;

                CurrentSettingsModel.IsWiremarkMode = labelSetupView.Model.IsWiremarkMode;

                var zoneContainers = LabelDesignFile.Instance.UdfDesign.Regions
                                                    .SelectMany(r => r.LabelEntities.OfType<ZoneContainerEntity>())
                                                    .ToList();

                EditorControlInstance.EditorSurfaceInstance.ToggleWireMarkMode(zoneContainers);
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
            }
            
            if (doesDesignNeedReload)
            {
                // Each template region's page orientation follows the label: Vertical gives
                // Landscape, anything else gives Portrait.
                foreach (var pageRegion in LabelDesignFile.Instance.UdfDesign.TemplateRegions)
                    pageRegion.PageProperties.PageOrientation = CurrentSettingsModel.Orientation == LabelOutputOrientation.Vertical ? PageOrientation.Landscape : PageOrientation.Portrait;

                // The label is only updated and the change broadcast for the selected label number
                // when the preprinted image update returns true.
                if (EditorSurface.UpdatePreprintedImage(LabelDesignFile.Instance.UdfDesign, PrePrintImageHelper.GetPrePrintImageFullPath(CurrentSettingsModel.YNumber)))
                {
                    EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);

                    //We signal the EditorSurfaceView to verify there are no elements outside the part boundaries
                    //this method also triggers an refresh of the labels from the editor surface
                    WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber));
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                }
            }

            if (wasLabelChanged)
            {
                // The PartInfo header is rewritten from labelPartInfo so the saved design carries
                // the size, part and orientation changes.
                LabelDesignFile.Instance.HeaderData["PartInfo"] = labelPartInfo.GetBasicDataXmlString();

                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                // This message is sent with -1 instead of a specific label number.
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
                OnPropertyChanged(nameof(LabelDimensions));
            }

            // This runs on every in-place path, even when nothing changed. It refreshes all labels
            // only when fit-to-content was turned off.
            CheckLabelsForOutOfZoneErrors(refreshAllLabels: needsRescaling);

            await DismissLabelSetup();

            EditorControlInstance.EditorSurfaceInstance.CanZoomToFit = true;
            Task.Delay(500).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => OnZoomToFit()))
                .SafeFireAndForget();

            // A pending request to open line-mode edit mode is consumed once. The timer callback
            // returns false, so ShowEditMode runs a single time, about 25 ms later on the
            // dispatcher.
            if (!IsGraphicMode && _showLineModeEditModeAfterIncompatibleSupply)
            {
                _showLineModeEditModeAfterIncompatibleSupply = false;
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(25), () =>
                {
                    ShowEditMode();
                    return false;
                });
            }
        }

        // This runs after every path that passes the null guard, including the popup paths, before
        // the user has answered.
        CheckIfShouldShowThumbnails(LabelDesignFile.Instance);
    }

    /// <summary>
    /// Holds 0 when no print start is running and 1 while OnPrintStart is inside its guarded block.
    /// It is changed only through Interlocked calls.
    /// </summary>
    private int _printStartInProgress;

    /// <summary>
    /// Does nothing when the print button is disabled. If the printer is already available it
    /// prints at once; otherwise it tries to connect first and either prints or shows a message
    /// saying the printer cannot be reached.
    /// </summary>
    private async Task OnPrintStart()
    {
        if (EnablePrintButton)
        {
            // When a print start is already running, a second tap is ignored instead of waiting
            // for the first.
            if (Interlocked.CompareExchange(ref _printStartInProgress, 1, 0) == 0)
            {
                try
                {
                    // The early return still passes through finally, so the flag is cleared after
                    // a direct print as well.
                    if (CanPrint)
                    {
                        OnPrint();
                        return;
                    }

                    await ShowSpinner("Connecting_Toast");

                    // The connection is attempted with a null argument and without the alert
                    // asking the user to connect by hand. A failure shows only the popup below.
                    var printerConnected = await PrinterConnectionHelper.ConnectToPrinter(null, showAlertToConnectManually: false);

                    //trigger property change (when the connection property is true, print button should be shown)
                    OnPropertyChanged(nameof(CanPrint));

                    // update buttons
                    OnPropertyChanged(nameof(ShowPrintEnabled));
                    // These notifications are raised before the spinner is hidden, so the print
                    // buttons already show the new connection state when the spinner goes away.
                    OnPropertyChanged(nameof(ShowPrintDisabled));

                    await HideSpinner();
                    if (printerConnected)
                    {
                        OnPrint();
                    }
                    else
                    {
                        // On failure nothing is printed. The flag is still released in finally, so
                        // the user can tap again to retry.
                        await Common.CustomNavigation.OpenPopupMessage("PrinterStatus_NoLongerAvailable".Localize(),
                            "PrinterStatus_CannotConnect".Localize());
                    }
                }
                finally
                {
                    // The flag is cleared in finally so that a failed connection or a popup does
                    // not leave printing blocked.
                    Interlocked.Exchange(ref _printStartInProgress, 0);
                }
            }
        }
    }
}

/*
 * Sets up how the editor page reacts to label errors, device setups and printer supply changes.
 * CheckLabelsForOutOfZoneErrors works out which label is being edited and computes its printable
 * zone in inches. It then gives the message panel's view model a fix function and three actions,
 * each of which ends with a zoom-to-fit on the main thread. The three setup handlers save the
 * chosen breaker box, terminal block or patch panel model as the default off the UI thread, and
 * record an undoable history command that swaps the per-label model. OnLoadedSupplyChanged
 * refreshes labels against the new printer supply, then reloads printer status.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelneNor.Enumeration;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using BelneNor.Models.TerminalBlock;
using BelneNor.Services;
using BelneNor.ViewModels;
using PE.Printing;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using Color = Microsoft.Maui.Graphics.Color;
using PE.Ble;
using Microsoft.Maui.ApplicationModel;
using System.Drawing;
using Microsoft.Extensions.DependencyInjection;
using CymeNia.LabelEditor;
using Mindscape.Raygun4Net;
using Microsoft.Maui.Controls.Compatibility;
using CymeNia.Logging;
using System.ComponentModel.DataAnnotations;

#nullable enable

namespace BelneNor.Pages
{
    public partial class EditorPage
    {
        #region Methods

        /// <summary>
        /// Only assigns callbacks on the message panel view model; nothing is checked or fixed
        /// until the panel invokes them.
        /// </summary>
        private void CheckLabelsForOutOfZoneErrors(CancellationToken cancelToken = new())
        {
            try
            {
                var viewModel = _messagePanelView.ViewModel;

                // Looks only in the first region for the label whose number matches the current
                // selection.
                var labelContent = LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents
                    .FirstOrDefault(x => x.LabelNumber == LabelDesignFile.Instance.CurrentSelectedLabelNumber);
                // Falls back to the selected label when the names differ, which includes the case
                // where no match was found: null?.LabalName is null, so unless the selected
                // label's name is also null, CurrentSelectedLabel is used.
                if (labelContent?.LabalName != LabelDesignFile.Instance.CurrentSelectedLabel?.LabalName)
                {
                    labelContent = LabelDesignFile.Instance.CurrentSelectedLabel;
                }

                // When no label resolves, FixErrorFunc keeps whatever it held before, but the
                // three actions below are still replaced.
                if (labelContent is not null)
                {
                    // Computed once here and captured by the closure, so a later fix uses these
                    // bounds even if printer information changes afterwards.
                    var printableZoneBoundsInInches = UDFPrintJobController.BuildPrintableZoneAreaInInches(
                        LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.CurrentPrinterInformation!,
                        labelContent);

                    viewModel.FixErrorFunc = () =>
                    {
                        try
                        {
                            var fixedError = FixErrorsForEntitiesOnLabel(labelContent, printableZoneBoundsInInches);

                            // Continuous labels that can fit to content are resized after entities
                            // move, then the view is zoomed to fit the new size.
                            if (EditorControlInstance.EditorSurfaceInstance
                                .CanFitToContentForContinuous)
                            {
                                EditorControlInstance.EditorSurfaceInstance
                                    .ResizeContinuousFitToContentLabelContents();
                                ZoomToFitCommand.Execute(null);
                            }

                            // The footer takes a one-based number, so label number 0 refreshes
                            // footer entry 1.
                            RibbonFooter?.Refresh(labelContent.LabelNumber + 1);
                            // Shapes are redrawn only if the editor is still showing the label
                            // that was fixed, since the user may have moved on.
                            if (EditorControlInstance.EditorSurfaceInstance
                                    .CurrentSelectedLabelNumber == labelContent.LabelNumber)
                            {
                                EditorControlInstance.EditorSurfaceInstance
                                    .CurrentSelectedLabel
                                    ?.RefreshLabelShapes(); //refresh current editor control if current label refreshes
                            }

                            return fixedError;
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
                        }

                        // Reached only when the fix threw, so the panel sees the error as not
                        // fixed.
                        return false;
                    };
                }

                viewModel.FirstAction = async () =>
                {
                    try
                    {
                        // Marks the design as changed only when it is editable, not a template,
                        // and saving is not set to never.
                        if (!IsReadOnly && !LabelDesignFile.Instance.IsTemplate &&
                            AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
                        {
                            _userModifiedLabel = true;
                            _fileSaveNeeded = true;
                        }

                        await SelectNextLabelWithError();
                        // After moving to the next label with an error, re-enables error handling
                        // and shows the third action.
                        viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;
                        await DeviceHelper.RunOnMainThreadAsync(() =>
                        {
                            //update the ui
                            OnZoomToFit();
                        });
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
                    }
                };

                viewModel.SecondAction = async () =>
                {
                    try
                    {
                        // Only the first label in the first region with a non-container entity in
                        // error is affected. All of that label's LabelEntities have HasError
                        // cleared, containers included.
                        if (LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents.FirstOrDefault(t =>
                                t.LabelEntities.GetNonContainerEntities().Any(y => y.HasError)) is { } labelContentWithError)
                        {
                            foreach (var contentEntityBase in labelContentWithError.LabelEntities)
                            {
                                contentEntityBase.HasError = false;
                            }
                        }

                        await SelectNextLabelWithError();
                        viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;
                        await DeviceHelper.RunOnMainThreadAsync(() =>
                        {
                            //update the ui
                            OnZoomToFit();
                        });
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
                    }
                };

                viewModel.ThirdAction = async () =>
                {
                    try
                    {
                        //reset all the errors
                        foreach (var contentEntityBase in LabelDesignFile.Instance.UdfDesign.Regions.First().LabelEntities.GetNonContainerEntities())
                        {
                            contentEntityBase.HasError = false;
                        }

                        await DeviceHelper.RunOnMainThreadAsync(() =>
                        {
                            //update the ui
                            OnZoomToFit();
                        });
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
                    }
                };
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
            }
        }

        private void OnBeginEditingAfterBreakerBoxSetup(BreakerBoxModel breakerBoxModel)
        {
            // The setting write runs on a pool thread. A ContinueWith without options runs whether
            // the write succeeded or faulted, so the zoom always happens.
            Task.Run(() =>
            {
                AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;
            }).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => { OnZoomToFit(); }));

            // Captured now, so undo and redo refresh the label only if it is the one that was
            // selected when setup finished, not the one selected at undo time.
            var currentLabelNumber = LabelDesignFile.Instance.CurrentSelectedLabelNumber;
            LabelDesignFile.Instance.CommandHistory.AddCommand(HistoryItemType.BreakerBoxModelChanged, (data, undoRedoAction) =>
            {
                var appData = BreakerBoxModelAppData.GetAppDataInstance(data.LabelDesign, false);
                // Undo restores PreviousModel and redo applies NewModel, keyed by the label number
                // stored in the history data.
                appData.BreakerBoxModels[data.LabelNumber] = undoRedoAction == HistoryChangeAction.Undo ? data.PreviousModel : data.NewModel;
                if (currentLabelNumber == data.LabelNumber)
                {
                    // Not awaited. The history callback returns at once and any exception from the
                    // label update is only logged.
                    UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign, data.PartInfo, data.LabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));
                }
            });
        }

        private void OnBeginEditingAfterTerminalBlockSetup(TerminalBlockModel terminalBlockModel)
        {
            // Same pattern as the breaker box handler: persist the default in the background, then
            // zoom on the main thread.
            Task.Run(() =>
            {
                AppSettings.LastUsedOrDefaultTerminalBlockModelSettings = terminalBlockModel;
            }).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => { OnZoomToFit(); }));

            var currentLabelNumber = LabelDesignFile.Instance.CurrentSelectedLabelNumber;

            // Records a terminal block change whose undo and redo swap the model stored for that
            // label number.
            LabelDesignFile.Instance.CommandHistory.AddCommand(HistoryItemType.TerminalBlockModelChanged, (data, undoRedoAction) =>
            {
                var appData = TerminalBlockModelAppData.GetAppDataInstance(data.LabelDesign, false);
                appData.TerminalBlockModels[data.LabelNumber] = undoRedoAction == HistoryChangeAction.Undo ? data.PreviousModel : data.NewModel;
                if (currentLabelNumber == data.LabelNumber)
                {
                    UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign, data.PartInfo, data.LabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));
                }
            });
        }

        private void OnBeginEditingAfterPatchPanelSetup(PatchPanelModel patchPanelModel)
        {
            // Same pattern again for patch panels: background save of the default, then a
            // main-thread zoom.
            Task.Run(() =>
            {
                AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;
            }).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => { OnZoomToFit(); }));

            var currentLabelNumber = LabelDesignFile.Instance.CurrentSelectedLabelNumber;
            // Undo and redo swap the patch panel model for the label and refresh it only when it
            // matches the label captured above.
            LabelDesignFile.Instance.CommandHistory.AddCommand(HistoryItemType.PatchPanelModelChanged, (data, undoRedoAction) =>
            {
                var appData = PatchPanelModelAppData.GetAppDataInstance(data.LabelDesign, false);
                appData.PatchPanelModels[data.LabelNumber] = undoRedoAction == HistoryChangeAction.Undo ? data.PreviousModel : data.NewModel;
                if (currentLabelNumber == data.LabelNumber)
                {
                    UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign, data.PartInfo, data.LabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));
                }
            });
        }

        private void OnLoadedSupplyChanged(object sender, EventArgs e)
        {
            // Uses the selected label's first Y number, which is null when no label is selected or
            // the list is empty.
            var yNumber = LabelDesignFile.Instance.CurrentSelectedLabel?.Underlying.YNumbers.FirstOrDefault();

            // The part info is fetched once and then used by the refresh filter below.
            var printerPartInfo = _printerLabelHelper
                .GetPrinterPartInfo(yNumber);

            var labelDesignFile = LabelDesignFile.Instance;
            async Task InternalRefreshLabels()
            {
                // The filter passed in keeps only entries whose Name differs from that printer
                // part's name.
                await labelDesignFile.RefreshLabelsOnPrinterSupplyInfoChanged(
                        _ => _.Where(p => p.Name != printerPartInfo.Name))
                    .ContinueWith(t => MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OnZoomToFit();

                        // Reloading printer status is started without being awaited, so failures
                        // there are logged separately from the refresh.
                        AsyncAwaitBestPractices.SafeFireAndForgetExtensions
                            .SafeFireAndForget(_printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true),
                                ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to reload printer status information."));

                        // Snackbar messages are switched on as soon as the reload has started, not
                        // after it finishes.
                        _printerStatusView.ViewModel.ShowSnackbarMessages = true;
                    }));
            }

            // The local function is started and not awaited, so the event handler returns
            // immediately and any failure is only logged.
            InternalRefreshLabels()
                .SafeFireAndForget(
                    ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to refresh labels."));
        }

        #endregion
    }
}

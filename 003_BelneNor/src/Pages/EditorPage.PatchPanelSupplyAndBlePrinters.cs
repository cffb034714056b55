/*
 * Reacts to events that reach the editor page from the patch panel setup, the printer's loaded
 * supply, Bluetooth printer discovery, the scanner button and culture changes, and adapts the open
 * label or the navigation to each. Patch panel results either start a new label, when the change
 * needs a new layout or another Y number, or rewrite the current label in place and push an undo
 * item. Supply and Bluetooth discovery handlers may run off the UI thread, so they filter their
 * input first and then move their UI work onto the main thread. Shared fields such as
 * `_fileSaveNeeded`, `_userModifiedLabel`, a scanner semaphore and a discovery lock with its flag
 * carry state between calls.
 */
using AsyncAwaitBestPractices;
using CloudFileProvider.UI.Mobile;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.PlatformDependencies;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using PE.Common;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.Printing;
using PE.PrinterServices;
using PE.UDF;
using CymeNia.LabelEditor;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CommandHistory = CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Pages;

/// <summary>
/// The editor page.
/// </summary>
public partial class EditorPage 
{
    #region Patch Panel Setup

    /// <summary>
    /// Applies the patch panel setup to the current label.
    /// </summary>
    /// <param name="patchPanelModel"></param>
    /// <param name="selectedYNumber"></param>
    /// <param name="doClearUndoHistory"></param>
    /// <returns></returns>
    private async Task OnBeginEditingAfterPatchPanelSetup(PatchPanelModel patchPanelModel, string selectedYNumber, bool doClearUndoHistory)
    {
        // The selected label number is used as the model index only while it lies inside the model
        // list; otherwise index 0 is used, e.g. 2 models with label 3 selected gives 0, while
        // label 1 stays 1.
        int currentLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber >= PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels.Count
            ? 0
            : EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber;
        var oldPatchPanelModel = PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber];

        // With no stored model for this label, nothing is applied and only the property-change
        // notification at the end is raised.
        if(oldPatchPanelModel is not null)
        {
            // A breaking model change or a different Y number needs a new label; any other change
            // is applied to the existing design below.
            if (PatchPanelModelAppData.AreBreakingChangesBeingMade(oldPatchPanelModel, patchPanelModel) || CurrentSettingsModel.YNumber != selectedYNumber)
            {
                // A clone is changed so that `CurrentSettingsModel` stays as it is until the new
                // settings are applied or handed to the popup.
                var newSettingsModel = CurrentSettingsModel.Clone();
                newSettingsModel.YNumber = selectedYNumber;
                // A vertical patch panel maps to Portrait output and any other to Landscape.
                newSettingsModel.Orientation = patchPanelModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

                // Check design for any data.
                if (LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
                        .OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey()) 
                    || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any())
                {
                    // The design holds user text, meaning text without an app default key, or
                    // groups, so the user is asked first; on this path the model list is not
                    // written here, and the model is only recorded as last used inside the passed
                    // action.
                    await ShowCreateNewLabelPopUp(
                        "CreateNewLabel_Title".Localize(),
                        "HomePage_CreateNewPatchPanelLabelMessage".Localize(),
                        newSettingsModel, null, 0, true, false,
                        () =>
                        {
                            AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;
                        });
                }
                else
                {
                    // The design holds nothing of the user's, so the new model, settings and
                    // defaults are stored and a new label is created at once.
                    PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber] = patchPanelModel;
                    AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;
                    CurrentSettingsModel = newSettingsModel;
                    AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                    CreateNewLabel(CurrentSettingsModel);
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed

                    if(RibbonFooter is not null)
                    {
                        // The add button is shown only when the part is continuous.
                        RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
                        RibbonFooter.Refresh();
                    }
                    await DismissLabelSetup();

                    // Zoom to fit with timing delay
                    OnZoomToFit();
                    // Zoom to fit runs once now and again 500 ms later; `ContinueWith` runs off
                    // the UI thread, so the second call is sent back to the main thread.
                    EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                    Task.Delay(500).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => OnZoomToFit())).SafeFireAndForget();
                }
            }
            else
            {
                var patchPanelModelEqualityComparer = new PatchPanelModelEqualityComparer();
                // The variable is true when the comparer finds the two models equal, so each
                // `!patchPanelModelChanged` test below means the models differ.
                bool patchPanelModelChanged = patchPanelModelEqualityComparer.Equals(oldPatchPanelModel, patchPanelModel);
                // The flag is only ever set here, never cleared, so an earlier pending save is
                // kept.
                _fileSaveNeeded = _fileSaveNeeded || !patchPanelModelChanged;

                // The new model is stored before the design is updated, so the update and the
                // later refresh see it.
                PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels[currentLabelNumber] = patchPanelModel;
                AppSettings.LastUsedOrDefaultPatchPanelModelSettings = patchPanelModel;

                if (!patchPanelModelChanged)
                {
                    var settingsModel = CurrentSettingsModel as DefaultSettingsPatchPanelModel;

                    // Computes the design changes for the new model and returns them as undo data,
                    // which gets both models added next.
                    PatchPanelModelChangedHistoryItemData itemData = settingsModel.UpdateDesignForNewLabel(
                        patchPanelModel,
                        LabelDesignFile.Instance.PartInfo,
                        EditorControlInstance.EditorSurfaceInstance.LabelDesign,
                        currentLabelNumber,
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);

                    itemData.NewModel = patchPanelModel;
                    itemData.PreviousModel = oldPatchPanelModel;

                    // On undo the previous model is put back and on redo the new one; the label is
                    // refreshed only if the label number captured when this item was made matches
                    // the item's label.
                    EditorControlInstance.EditorSurfaceInstance.PushUndoItem(new PatchPanelModelChangedHistoryItem(itemData, (data, undoRedoAction) =>
                    {
                        PatchPanelModelAppData.GetAppDataInstance(data.LabelDesign).PatchPanelModels[data.LabelNumber]
                            = undoRedoAction == CommandHistory.HistoryChangeAction.Redo ? data.NewModel : data.PreviousModel;

                        if (currentLabelNumber == data.LabelNumber)
                        {
                            // Runs without being awaited, and any exception is logged instead of
                            // rethrown.
                            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign, data.PartInfo, data.LabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));
                        }
                    }));
                }

                // The label is refreshed whether or not the model changed.
                UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo, currentLabelNumber).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the breaker box label."));

                if(doClearUndoHistory)
                {
                    // Clearing here also drops the undo item just pushed, and both flags are reset
                    // so the label counts as unmodified.
                    EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                    _fileSaveNeeded = _userModifiedLabel = false;
                }

                await DismissLabelSetup();
            }
        }
        // Raised on every path, including when no model was stored.
        OnPropertyChanged(nameof(CanHideThumbnailsOption));
    }
    #endregion Patch Panel Setup
        
    #region Go Home Click

    /// <summary>
    /// On go home.
    /// </summary>
    /// <returns></returns>
    private async Task OnGoHomeFromSetupPage()
    {
        // The setup page is popped first, then the editor itself is closed.
        await Common.CustomNavigation.PopAsync();
        await OnClose();
    }

    #endregion Go Home Click

        
    #region Loaded Supply Changed

    /// <summary>
    /// On loaded supply changed.
    /// </summary>
    /// <param name="yNumber"></param>
    /// <returns></returns>
    private async Task OnLoadedSupplyChanged(string yNumber)
    {
        try
        {
            // Blank Y numbers are ignored and not recorded.
            if (string.IsNullOrWhiteSpace(yNumber))
            {
                return;
            }

            // The Y number is kept before the readiness check, so it is still held when the label
            // has not finished loading.
            _yNumberFromLoadedSupplyChanged = yNumber;
            if(!_labelCreatedOrFinishedLoading)
            {
                return;
            }

            var labelDesignFile = LabelDesignFile.Instance;
            // Nothing is done without part info or when the supply already matches the label's
            // default Y number.
            if(labelDesignFile?.PartInfo is null || labelDesignFile.PartInfo.DefaultYNumber == yNumber)
            {
                return;
            }

            // Read-only labels, templates, prompt-at-print files, files with several label sets
            // and multipart files are never adapted to the supply.
            if(IsReadOnly
                || labelDesignFile.IsTemplate
                || labelDesignFile.IsPromptAtPrint()
                || labelDesignFile.HasMultipleLabelSets
                || labelDesignFile.IsMultipartFile)
            {
                return;
            }

            // The standard parts database is searched first and the custom one only when that
            // finds nothing.
            var printerPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true) ?? Common.GetCustomPartsDb()?.GetLabelPartByYNumber(yNumber, true);
            if(printerPartInfo is null)
            {
                return;
            }

            var appDefaultParts = AppDefaultsPartsFilter.GetAppDefaultsParts(CurrentAppType);
            if(appDefaultParts is null)
            {
                // Logged as a warning because without app default parts the supply cannot be
                // matched.
                ProxyLogger.Instance.Warn(GetType(), $"{nameof(appDefaultParts)} is null, Current App Type is: {CurrentAppType}.");
                return;
            }

            // The supply is offered only if at least one app default part matches it (by name, as
            // the app launchers compare parts).
            if(appDefaultParts.All(appPart => appPart.Name != printerPartInfo.Name))
            {
                return;
            }

            // The open label is adapted to the loaded supply on the main thread, because this
            // handler may be raised from elsewhere.
            await MainThread.InvokeOnMainThreadAsync(() => CheckIsPrinterChange(labelDesignFile, yNumber, printerPartInfo));
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so a failed supply change never reaches the
            // caller.
            ProxyLogger.Instance.Error(GetType(), ex, "Error when the loaded supply changed.");
        }
    }
    #endregion Loaded Supply Changed

    #region Show Scanner Page

    /// <summary>
    /// Scanner page.
    /// </summary>
    /// <param name="entityToOperateOn"></param>
    /// <returns></returns>
    private async Task<bool> ShowScannerPageForSelectedEntity(EntityBase entityToOperateOn)
    {
        // Only one call at a time gets past this point; each branch below releases the semaphore
        // again before returning.
        await _onlyAllowOneScannerPageAtATimeSemaphore.WaitAsync();

        // The camera permission request shows a rationale text.
        if (await PermissionHelper.RequestPermission<AndroidPermissions.Camera>(new(), "ScannerPage_CameraPermissionRationale".Localize()))
        {
            // A scanner page already on top of the stack is not pushed again, and the method
            // returns false.
            if (Common.CustomNavigation.NavigationStack.Last() is ScannerPage)
            {
                _onlyAllowOneScannerPageAtATimeSemaphore.Release();
            }
            else
            {
                // Hide ALL top panels (Properties, BarcodeRenderingOptions, FontSettingsPanel, PlantNumberSequenceControl/DateEncoding/Etc) before navigation.
                // In the case of BarcodeRenderingOptions, hiding it from the EditorSurfaceView OnCloseTouched event seems to end up put in a buggy state when going to the Scan Page and Back.
                await HideAllSlideViews();

                // The page receives the entity to work on.
                ScannerPage scannerPage = new(entityToOperateOn);

                // True is returned only after a new scanner page has been pushed.
                await Common.CustomNavigation.PushAsync(scannerPage);

                _onlyAllowOneScannerPageAtATimeSemaphore.Release();

                return true;
            }
        }
        else
        {
            // With the camera denied, a popup explains this and its accept action opens the device
            // settings.
            await Common.CustomNavigation.OpenPopupMessage(
                "ScannerPage_CameraAccessDisabled".Localize(),
                "ScannerPage_UseTheSettings".Localize(),
                "Settings".Localize().ToUpper(),
                "Cancel".Localize(),
                showCancelButton: true,
                acceptAction: () => Common.GetInstance<IExternalApplicationUtil>().LaunchSettings());

            _onlyAllowOneScannerPageAtATimeSemaphore.Release();
        }

        return false;
    }
    #endregion Show Scanner Page


    /// <summary>
    /// The bottom drawer is awaited before the preview area is shown, and its height is computed
    /// with the sequence case flagged separately.
    /// </summary>
    private async Task ShowPreviewAreaAndBottomDrawer(InputDataType inputDataType)
    {
        ShowDeleteButton = false;
        TopBarInputTypeContent.SetTextInputType(inputDataType);

        var previewAreaView = CreatePreviewAreaContent(_currentlySelectedEntity, inputDataType);
        var bottomDrawerView = CreateBottomDrawerContent(true, _currentlySelectedEntity, inputDataType);
        double bottomDrawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, false, inputDataType == InputDataType.Sequence);
        await DisplayBottomDrawerContent(bottomDrawerView, bottomDrawerHeight);

        DisplayPreviewAreaContent(previewAreaView);
    }

    /// <summary>
    /// Event handler for what to do when the printer list changes.
    /// </summary>
    /// <param name="e"></param>
    private async Task OnBlePrinterListChanged(IEnumerable<BleGenericPrinterInformation> e)
    {
        // A null or empty discovery result is ignored.
        if(e is null || !e.Any())
        {
            return;
        }

        // The lock makes the check and set of the flag atomic, so a second concurrent call returns
        // at once instead of waiting.
        lock(_checkStateDueToBlePrinterDiscoveryChangeLock)
        {
            if (_isUpdatingStateDueToBlePrinterDiscoveryChange)
            {
                return;
            }

            _isUpdatingStateDueToBlePrinterDiscoveryChange = true;
        }

        try
        {
            // Setup is offered only when no printer is configured and discovery is not set to be
            // ignored.
            if (AppSettings.PrinterInformationList.Count > 0
                || Common.IgnoreBLEDiscovery)
            {
                return;
            }

            // A printer setup page already on the stack means setup is in progress, so another is
            // not opened.
            if(Common.CustomNavigation.NavigationStack.Any(p => p is PrinterSetupPage || p is PrinterSetupProtocolSelectionPage))
            {
                return;
            }

            // Awaiting the whole setup keeps the flag set until it ends, so discoveries during
            // setup are dropped.
            await MainThread.InvokeOnMainThreadAsync(async () => await StartBlePrinterSetup(Common.CustomNavigation.NavigationStack.Last()));
        }
        finally
        {
            // Reset in `finally`, so an exception or early return never leaves discovery blocked.
            lock(_checkStateDueToBlePrinterDiscoveryChangeLock)
            {
                _isUpdatingStateDueToBlePrinterDiscoveryChange = false;
            }
        }
    }

    /// <summary>
    /// Opens the printer setup and waits until a printer is added or the setup is closed.
    /// </summary>
    /// <param name="currentPage"></param>
    /// <returns></returns>
    private static async Task StartBlePrinterSetup(Page currentPage)
    {
        // The setup page is created with the page it was opened from.
        var printerSetupPage = new PrinterSetupPage(currentPage);
        var tcs = new TaskCompletionSource<object>();

        // Adding a printer and closing the setup both complete the task; `TrySetResult` lets the
        // second event do nothing.
        void OnPrinterSetupFinished(object sender, EventArgs e) => tcs.TrySetResult(null);

        printerSetupPage.PrinterAddedEvent += OnPrinterSetupFinished;
        printerSetupPage.PrinterSetupClosedEvent += OnPrinterSetupFinished;

        // The setup flow starts with no printer type given, and the method then waits for one of
        // the two events.
        await printerSetupPage.AdvanceScreenForPrinterType(null);
        await tcs.Task;
    }

    /// <summary>
    /// Do not allow an App Default app to add more than one entity per section.
    /// </summary>
    /// <returns></returns>
    private bool ShowAddButtonForObjectBoundedApps()
    {
        // True for every settings model that is not dual-entity; a dual-entity model decides
        // through `CanAddEntity`.
        return CurrentSettingsModel is not DualEntitySettingsBaseModel dualEntitySettingsBaseModel || dualEntitySettingsBaseModel.CanAddEntity();
    }

    /// <summary>
    /// Event handler when the culture changes.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static async void OnCultureChanged(object sender, EventArgs e)
    {
        // Runs as an `async void` event handler and only tells the user to restart; the language
        // is not changed here.
        await Common.CustomNavigation.OpenPopupMessage("RestartToChangeLanguageTitle".Localize(), "RestartToChangeLanguageMessage".Localize(), "OK".Localize().ToUpper());
    }

    /// <summary>
    /// Cleans up the barcode tab of the property view shown in the bottom slide view.
    /// </summary>
    private void CleanupBarcodePropertyTabView()
    {
        // Only a tabbed property view in the bottom slide view is handled, and only its first
        // optical code tab is cleaned up.
        if (_bottomSlideViewContentPresenter?.Content is TabbedPropertyView tabbedPropertyView)
        {
            tabbedPropertyView.ChildViews.OfType<OpticalCodeTabPropertyView>().FirstOrDefault()?.Cleanup();
        }
    }
}

/*
 * Handles the editor's save, clear-to-template, print preview, print, store-on-printer and
 * linked-object deletion actions, and keeps editor state in step with the current selection.
 * OnPrint and OnStoreOnPrinter both start OnPrintImplementation without awaiting it. That method
 * connects to a printer if needed, refuses to start a second job, and then runs the validation and
 * out-of-zone checks as a callback chain ending in DoPrint. DoPrint sends the job through a fresh
 * PrintOptionsViewModel whose status events reach OnPrintStatusChanged, which sets and clears
 * IsPrinting on the main thread. The delete handlers share one overlay on MainLayout: each removes
 * it and hides FullPageDarkScrim.
 */
using System.Collections.Concurrent;
using System.Drawing;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Layouts;
using Mindscape.Raygun4Net;
using PE.Fonts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelProperties;
using PE.PrinterServices;
using PE.Printing;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using SharedCommonUtilities;
using Color = Microsoft.Maui.Graphics.Color;
using Rect = Microsoft.Maui.Graphics.Rect;
using static BelneNor.Common;

namespace BelneNor.Pages;

public partial class EditorPage
{
    /// <summary>
    /// Saves the label to disk
    /// </summary>
    private async Task<bool> SaveLabel(bool promptForFilenameIfIsDefaultNewFilename)
    {
        // The current name is read first so the helper can decide whether to prompt for a new one.
        string originalFilename = LabelDesignFile.Instance.FileName;

        bool result = await _saveFileHelper.SaveFile(originalFilename, promptForFilenameIfIsDefaultNewFilename);

        // FileName is raised again because the save may have changed the name. On failure
        // _fileSaveNeeded is left as it was, so unsaved changes still count.
        if (result)
        {
            _fileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));
        }

        return result;
    }

    /// <summary>
    /// Event for tapping the clear contents button.  Applies to both template and label design handling.  Template
    /// is restored to default and label is saved as is when loaded.
    /// </summary>
    private async void OnClearContents()
    {
        // The view is zoomed to fit and open popups are closed before the confirmation appears.
        OnZoomToFit();
        await ClosePopups(false);

        // The primary button reloads the file at _templateFilepath over the current contents. The
        // secondary button only closes the popup. Exceptions in either command go to the
        // onException logger instead of being rethrown.
        BasicPopup clearTemplateMessage = new BasicPopup(new()
            {
                Title = "ClearTemplateView_ClearTemplate".Localize(),
                Message = "ClearTemplateView_Text".Localize(),
                PrimaryButtonText = "CLEAR".Localize(),
                PrimaryButtonCommand = new AsyncCommand(async () =>
                {
                    // The helper returns a tuple of the opened design file and its original
                    // filename, and is given a callback that exits the editor page.
                    var openResult = await OpenFileAndHandleExceptions(
                        GetInstance<ILocalFileService>(),
                        _templateFilepath,
                        async void () => { await ExitEditorPage(); },
                        false);

                    LabelDesignFile labelDesignFile = openResult.Item1;
                    string originalFilename = openResult.Item2;

                    await LoadFile(
                        labelDesignFile,
                        originalFilename,
                        OpenFromLocation.DoNotTrack,
                        true,
                        true);

                    // If opening or loading throws, this close is skipped and the error goes to
                    // the onException handler.
                    await CustomNavigation.ClosePopupAsync();
                }, onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to clear the template.");
                }),
                SecondaryButtonCommand = new AsyncCommand(async () =>
                {
                    await CustomNavigation.ClosePopupAsync();
                }, onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the clear template popup.");
                })
            }
        );

        // Thickness values are left, top, right, bottom margins.
        await CustomNavigation.OpenPopup(clearTemplateMessage, new Thickness(25, 100, 25, 50));
    }

    /// <summary>
    /// Goes to full size editor, then shows print preview
    /// </summary>
    private async Task OnPrintPreview()
    {
        await CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

        await ClosePopups(false);
        // The scrim covers the editor while the preview is being prepared.
        FullPageDarkScrim.IsVisible = true;

        // Read-only designs go straight to the preview. Otherwise the validation check runs first,
        // and its callback starts the out-of-zone check. That check is only active when
        // CheckForErrorsPrePrinting is on and the design is not a template, and its callback shows
        // the preview fire-and-forget, logging any error.
        if (IsReadOnly)
        {
            await DoPrintPreview();
        }
        else
        {
            CheckLabelsForValidationErrors(-1, true, () =>
            {
                CheckLabelsForOutOfZoneErrors(-1,
                    AppSettings.CheckForErrorsPrePrinting && !LabelDesignFile.Instance.IsTemplate, () =>
                    {
                        DoPrintPreview()
                            .SafeFireAndForget(ex =>
                            {
                                ProxyLogger.Instance.Error(GetType(), ex,
                                    "Error when showing print preview after fixing out of zone errors");
                            });
                    });
            });

            // This is called right after the checks are started, not from their callbacks, so it
            // does not wait for the preview.
            await SelectNextLabelWithError();
        }
    }

    private async Task DoPrintPreview()
    {
        // The preview works on a clone of the surface design, and only its first side is passed
        // on. Borders for editable template objects are turned off on that cloned region.
        var designClone = (Design)EditorControlInstance.EditorSurfaceInstance.LabelDesign.Clone();
        var selectedRegion = designClone.FirstSide;
        EditorControlInstance.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(selectedRegion, false);

        // The view model takes the cut option persisted in the design file and the print options
        // currently held by the printer status view.
        var viewModel =
            new
                PrintOptionsViewModel(
                    selectedRegion,
                    _printerStatusView.ViewModel,
                    CurrentSettingsModel.ApplicationType.ToString(),
                    CurrentSettingsModel.AnalyticsString)
                {
                    CutOption = LabelDesignFile.Instance.PersistedCutOption,
                    PrintOptions = _printerStatusView.PrintOptions
                };

        // Printing from the preview page updates date/time entities, just as DoPrint does after a
        // direct print.
        viewModel.LabelsPrintedEvent += (s, e) =>
        {
            UpdateDateTimeEntitiesOnPrint();
        };

        PrintOptionsPage printOptions =
            new(viewModel, _printerStatusView.ViewModel, _printerStatusView);
        await CustomNavigation.PushAsync(printOptions);
        // The flag is false for cable flags. For BWS data comm port ID designs it is true only
        // while patch panel wire marker labels are shown.
        printOptions.ShowPrintPreview(designClone,
            EditorControlInstance.EditorSurfaceInstance.PartInfo,
            CurrentAppType != AppType.CableFlag &&
            (!LabelDesignFile.Instance.IsBwsDataCommPortIdApp || _isShowingPatchPanelWiremarkLabels));

        // A background connection is started only when a printer was already selected. The preview
        // page is pushed either way.
        if (AppSettings.SelectedPrinterInformation != null)
        {
            PrinterConnectionHelper.ConnectToPrinterBackground(null, true, true, false);
        }

        // The analytics event is logged only when the status has a non-empty raw severity. For a
        // severity S and message title T, it logs "Printer S" as the message and "S: T" as the
        // action.
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            if (string.IsNullOrEmpty(_printerStatusView.ViewModel?.PrinterStatusDetails.RawSeverity))
            {
                return;
            }

            var message = "Printer " + _printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity;
            var action = _printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity + ": " +
                         _printerStatusView.ViewModel.PrinterStatusDetails.MessageTitle;
            Analytics?.LogEvent("Printer_Error", message, action);
        });
    }

    /// <summary>
    /// Prints the label
    /// </summary>
    private async Task OnPrint()
    {
        // A null filename means a normal print rather than a store. The returned task is
        // discarded, so this method returns before printing completes.
        _ = OnPrintImplementation(null);
    }
    
    /// <summary>
    /// Stores the label onto the selected printer
    /// </summary>
    private async Task OnStoreOnPrinter()
    {
        // The status panel is collapsed and shape selection is cleared before the filename prompt
        // appears.
        if (_printerStatusView.IsVisible)
        {
            CollapsePrinterStatusView();
        }

        EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.DeselectAllShapes();

        OnZoomToFit();
        await ClosePopups(false);

        // FileMayExist lets the user choose a name that is already taken. A null, empty or
        // whitespace answer cancels the action, and no analytics event is logged.
        var choice = await SaveFileHelper.PromptForUniqueFilename("SaveLabelView_StoreOnPrinter".Localize(),
            LabelDesignFile.Instance.FileName, SaveLabelViewModel.FilenameRestriction.FileMayExist, true);

        if (string.IsNullOrWhiteSpace(choice))
        {
            return;
        }

        // The analytics event is logged right after the print starts, not after it finishes,
        // because the task is discarded.
        _ = OnPrintImplementation(choice);
        Analytics?.LogEvent("Files", "Store On Printer", "Store_On_Printer");
    }

    /// <summary>
    /// Actual printing implementation
    /// </summary>
    private async Task OnPrintImplementation(string storeOnPrinterFilename, int? labelNumber = null)
    {
        // Cut options are refreshed before any connection attempt or job.
        _printerStatusView.UpdateAvailableCutOptions();

        // When the page cannot print, a connection is attempted and the derived print properties
        // are raised again, because the connection may change them. The method continues only if
        // the connection succeeded and either printing is now possible or a store filename was
        // given. For example, a successful connection that still leaves CanPrint false continues
        // only when storing.
        if (!CanPrint)
        {
            bool result = await PrinterConnectionHelper.ConnectToPrinter(null);

            OnPropertyChanged(nameof(CanPrint));
            OnPropertyChanged(nameof(ShowPrintEnabled));
            OnPropertyChanged(nameof(ShowPrintDisabled));

            // If printer not connected, or connected printer cannot print and one of the store actions wasn't used, get out here.
            if (!result || (!CanPrint && storeOnPrinterFilename is null))
            {
                return;
            }
        }

        // _isPrinting covers this method from here to the finally block. IsPrinting is set by
        // OnPrintStatusChanged between the Printing status and success or failure. Either one
        // being set blocks a new job.
        if (_isPrinting || IsPrinting)
        {
            // Disallowing printing while printing occurs to prevent some possible concurrency issues
            return;
        }

        try
        {
            _isPrinting = true;
            await CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            await Task.Delay(100);

            if (_printerStatusView.IsVisible)
            {
                CollapsePrinterStatusView();
            }

            await ClosePopups(false);

            if (IsReadOnly)
            {
                await DoPrint(storeOnPrinterFilename, labelNumber);
            }
            else
            {
                // This is the same check chain as the preview: validation, then the out-of-zone
                // check (only with CheckForErrorsPrePrinting on and a non-template design), then
                // DoPrint.
                CheckLabelsForValidationErrors(-1, true, () => { CheckLabelsForOutOfZoneErrors(-1, AppSettings.CheckForErrorsPrePrinting && !LabelDesignFile.Instance.IsTemplate, async () => { await DoPrint(storeOnPrinterFilename, labelNumber); }); });

                // This is called after the chain is started and does not wait for DoPrint.
                await SelectNextLabelWithError();
            }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error printing.");
        }
        finally
        {
            _isPrinting = false;
        }
    }

    private async Task DoPrint(string storeOnPrinterFilename, int? labelNumber = null)
    {
        // Printing uses a Clone(true) of the file's UDF first side, not the surface clone used for
        // preview. Template-object borders are turned off on that copy.
        var selectedRegion = LabelDesignFile.Instance.UdfDesign.FirstSide.Clone(true);
        EditorControlInstance.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(selectedRegion, false);


        // The options are cloned so the per-job overrides below do not change the status view's
        // stored options.
        var opts = _printerStatusView.PrintOptions.Clone();

        // A single-label print replaces every range. For labelNumber 3 this gives one range 3..3
        // with one copy and a total count of 1.
        if (labelNumber.HasValue)
        {
            opts.PrintRanges.Clear();
            opts.PrintRanges.Add(new PrintRange
                { StartLabel = labelNumber.Value, EndLabel = labelNumber.Value, LabelCopies = 1 });
            opts.CopiesToPrint = CopiesToPrint.UserLabelCopies;
            opts.LabelsToPrint = LabelsToPrint.AllLabels;
            opts.LabelCopies = 1;
            opts.TotalLabelCount = 1;
        }

        // StoreToPrinter follows whether a filename was passed. SubstratePart is the related part
        // whose YNumber matches the default Y number, or null if none matches.
        opts.StoreToPrinter = storeOnPrinterFilename is not null;
        opts.SubstratePart = LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(p => p.YNumber == LabelDesignFile.Instance.PartInfo.DefaultYNumber)?.PartName;

        var viewModel = new PrintOptionsViewModel(
            selectedRegion,
            _printerStatusView.ViewModel,
            CurrentSettingsModel.ApplicationType.ToString(),
            CurrentSettingsModel.AnalyticsString)
        {
            PrintOptions = opts,
            StoreOnPrinterFileName = storeOnPrinterFilename
        };

        // Each print builds a new view model and subscribes the status handler to it.
        viewModel.PrintStatusChanged += OnPrintStatusChanged;

        await viewModel.SendToPrinter(false);

        // Any print activities on BelneNor should trigger the date time modification.  Primarily DateTimeRedraw and DateTime increments.
        UpdateDateTimeEntitiesOnPrint();
    }

    private void UpdateDateTimeEntitiesOnPrint()
    {
        // The whole chain is null-checked, so nothing happens when no design or first side is
        // loaded.
        if (LabelDesignFile.Instance?.UdfDesign?.FirstSide == null)
        {
            return;
        }

        DateTimeUtilities.UpdateDateTimeEntities(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.UdfDesign.FirstSide, true);

        // The selected label's shapes and the footer are refreshed so they show the updated
        // date/time values.
        EditorControlInstance?.EditorSurfaceInstance?.CurrentSelectedLabel?.RefreshLabelShapes();
        RibbonFooter?.Refresh();
    }

    private void OnPrintStatusChanged(object sender, PrintJobStatusEventArgs e)
    {
        // Status events are handled on the main thread because they drive the spinner, snackbar
        // and page properties. Exceptions are logged inside the handler.
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            try
            {
                var done = false;

                switch (e.PrintJobStatus)
                {
                    // Setting IsPrinting here also makes OnPrintImplementation reject new jobs
                    // until this job ends.
                    case PrintJobStatus.Printing:
                        await CustomNavigation.ShowLoadingSpinner("PrintQueueStatus_Printing");
                        IsPrinting = true;
                        await Task.Delay(100);
                        break;

                    case PrintJobStatus.PrintingSucceeded:
                        var printerInformation = AppSettings.SelectedPrinterInformation;
                        // The "sent" snackbar is skipped only for a BLE printer that has neither
                        // PICL nor BMP protocol. A null printer, any non-BLE printer, or a BLE
                        // printer with either feature shows it.
                        if (printerInformation is null || !printerInformation.IsBlePrinter() ||
                            printerInformation.IsPiclEnabled || printerInformation.IsBmpProtocol)
                        {
                            await CustomNavigation.ShowSnackbarMessage("PrintOptionsPage_SentToPrinter".Localize());
                        }

                        await CustomNavigation.HideLoadingSpinner();

                        done = true;
                        break;

                    case PrintJobStatus.PrintingFailed:
                        // On failure the status view model handles the error and the job is then
                        // treated as ended.
                        await _printerStatusView.ViewModel.HandlePrintFailureAsync(e);
                        done = true;
                        break;
                }

                // Only success and failure end a job. Other statuses leave IsPrinting unchanged.
                // When the page is sleeping, monitoring of the selected printer is stopped once
                // the job ends.
                if (done)
                {
                    IsPrinting = false;
                    await CustomNavigation.DismissSnackbarMessage();

                    if (IsSleeping)
                    {
                        var selectedPrinter = AppSettings.SelectedPrinterInformation;
                        if (selectedPrinter != null)
                        {
                            await PrinterConnectionHelper.StopMonitoringPrinter(selectedPrinter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred during printer status change.");
            }
        });
    }

    private void OnDeleteLinkedObjects()
    {
        HideBottomDrawer();
        FullPageDarkScrim.IsVisible = true;
        // The view is added as an overlay on MainLayout and the three delete handlers remove it.
        // It is placed with proportional position and width: centered at x 0.5, 15% down, 90%
        // wide, with automatic height.
        var deleteViewObjects = new DeleteLinkedObjectsView();
        deleteViewObjects.DeleteSingleObjectEvent += OnDeleteSingleObject;
        deleteViewObjects.CancelDeleteObjectEvent += OnCancelDeleteObject;
        deleteViewObjects.DeleteEntireSetEvent += OnDeleteEntireSet;

        AbsoluteLayout.SetLayoutFlags(deleteViewObjects,
            AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(deleteViewObjects,
            new Rect(
                0.5,
                0.15,
                0.9,
                AbsoluteLayout.AutoSize));

        MainLayout.Children.Add(deleteViewObjects);
    }

    private void OnCancelDeleteObject(object sender, EventArgs e)
    {
        RemovePopupMenu();
        // Only the first child whose exact type is DeleteLinkedObjectsView is removed. Subclasses
        // would not match.
        var removableItem = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(DeleteLinkedObjectsView));
        if (removableItem is not null)
        {
            MainLayout.Children.Remove(removableItem);
        }

        FullPageDarkScrim.IsVisible = false;
    }

    private void OnDeleteSingleObject(object sender, EventArgs e)
    {
        // This flag decides whether deletion only clears data instead of removing the objects.
        bool onlyClearsAreAvailable = ShouldOnlyClearDataOnDelete();

        // After deletion, dual-entity models are reset so they match the changed design. A
        // design-changed message with -1 is then broadcast.
        EditorControl.EditorSurfaceInstance.DeleteSelectedObjects(onlyClearsAreAvailable,
            CurrentSettingsModel is DefaultSettingsCableFlagModel, false);
        (CurrentSettingsModel as DualEntitySettingsBaseModel)?.ResetDualEntitiesForUpdatedDesign(EditorControl.EditorSurfaceInstance);
        RemovePopupMenu();

        var removableItem = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(DeleteLinkedObjectsView));
        if (removableItem is not null)
        {
            MainLayout.Children.Remove(removableItem);
        }

        FullPageDarkScrim.IsVisible = false;
        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
    }

    private void OnDeleteEntireSet(object sender, EventArgs e)
    {
        bool onlyClearsAreAvailable = ShouldOnlyClearDataOnDelete();

        // The return value says whether the surface should switch to single view at label 0
        // afterwards.
        bool shouldAddNewObjects = EditorControl.EditorSurfaceInstance.DeleteAllLinkedObjects(onlyClearsAreAvailable,
            CurrentSettingsModel is DefaultSettingsCableFlagModel);
        (CurrentSettingsModel as DualEntitySettingsBaseModel)?.ResetDualEntitiesForUpdatedDesign(EditorControl.EditorSurfaceInstance);

        // For cable flags, labels are scanned from last to second, skipping the first, and a label
        // with exactly two entities is deleted. Scanning backwards keeps the remaining indexes
        // valid as labels are removed. With 4 labels, indexes 3, 2 and 1 are checked.
        if (CurrentSettingsModel is DefaultSettingsCableFlagModel)
        {
           var mainRegion = EditorControl.EditorSurfaceInstance.LabelDesign.Regions[0];
           var labelContentCollection = mainRegion.LabelContents;
           for (var i = labelContentCollection.Count() -1; i > 0; i--)
           {
               if (labelContentCollection[i].LabelEntities.Count() == 2)
                 mainRegion.DeleteLabel(labelContentCollection[i].LabelNumber);

           }
        }

        RemovePopupMenu();

        var removableItem = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(DeleteLinkedObjectsView));
        if (removableItem is not null)
        {
            MainLayout.Children.Remove(removableItem);
        }

        FullPageDarkScrim.IsVisible = false;

        // Invalidate everything since they may have deleted text and is now trying to add new text entities
        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));

        if (shouldAddNewObjects)
        {
            EditorControl.EditorSurfaceInstance.ShowLabelInSingleView(0);
        }

        // The candidate label numbers start at the label after the current one. Enumerable.Range
        // takes a start and a count, and the count here is the last label's number: with current 2
        // and last 5 it yields 3 through 7.
        EditorControl.EditorSurfaceInstance.ActiveRegion.RemoveEmptyLabelContents(
            Enumerable.Range(EditorControl.EditorSurfaceInstance.CurrentSelectedLabelNumber + 1,
                EditorControl.EditorSurfaceInstance.ActiveRegion.LabelContents.Last().LabelNumber),
            EditorControl.EditorSurfaceInstance.ActiveRegion.GenerateEmptyLabelContents);

        OnZoomToFit();

        // In ELM Lite a new object is added right away and the thumbnail ribbon is hidden.
        if (IsELMLite)
        {
            OnAddNewObject();
            HideThumbnailRibbonFooter();
        }
    }

    private void HideThumbnailRibbonFooter()
    {
        // The multi-label flag is cleared, both thumbnail presenters are hidden, the ribbon row
        // collapses to height 0, and the ribbon column sizes itself.
        _isLabelHasMultiLabel = false;
        OnPropertyChanged(nameof(IsLabelHasMultiLabel));
        OnHideRibbonFooter();

        HorizontalThumbnailPresenter.IsVisible = false;
        VerticalThumbnailPresenter.IsVisible = false;
        RibbonRow.Height = 0.0;
        RibbonColumn.Width = GridLength.Auto;
    }

    private bool ShouldOnlyClearDataOnDelete()
    {
        // Zone containers are left out of the selection. For cable flag designs, any selected
        // cable flag entity means clear only.
        var entities = EditorControl.EditorSurfaceInstance.SelectionManager
            .GetSelectedEntities(EditorControlInstance.EditorSurfaceInstance.ActiveRegion)
            .Where(e => e is not ZoneContainerEntity).ToList();

        if (CurrentSettingsModel is DefaultSettingsCableFlagModel &&
            entities.Any(e => DefaultSettingsCableFlagModel.EntityIsCableFlagEntity(e)))
        {
            return true;
        }


        // In other cases the first remaining entity decides: clear only if its parent is a zone
        // container. An empty selection gives false.
        return entities.FirstOrDefault()?.Parent is ZoneContainerEntity;
    }

    /// <summary>
    /// Swaps the current edit area with the incoming one based on which entity was selected in the editor
    /// </summary>
    private void SelectionProperties_SelectionChangedPropertiesEvent(object sender, SelectionChangedPropertiesEventArgs e)
    {
        // Zone containers are ignored in the count. Zero or several selected entities clear the
        // single selection, and the delete button is then shown only for templates.
        if (e.SelectedEntities.Values.Select(v=>v.Entity).Count((ent) => ent is not ZoneContainerEntity) != 1)
        {
            _currentlySelectedEntity = null;
            if (IsTemplate)
            {
                ShowDeleteButton = true;
            }
            else
            {
                ShowDeleteButton = false;
            }

            if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsBaseModel)
            {
                dualEntitySettingsBaseModel.SelectedDualEntity = null;
                OnPropertyChanged(nameof(CanAddObjects));
            }
            
        }
        else
        {
            var selectedEntity = e.SelectedEntities.Values.Select(v => v.Entity).FirstOrDefault(ent => ent is not ZoneContainerEntity);

            _currentlySelectedEntity = selectedEntity;
            // For dual-entity models, the entity's TextEntity double property is an index into the
            // current label's dual entities. For continuous parts the current label number is the
            // list index, otherwise 0. A value of 1.0 selects the second dual entity.
            if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsBaseModel &&
                 _currentlySelectedEntity is EntityWithDynamicProperties dynamicProperties &&
                    dynamicProperties.ContainsDoublePropertyKey("TextEntity"))
            {
                var dualEntityListModel = dualEntitySettingsBaseModel.GetDualEntityModelList();
                var currentLabelIndex = LabelDesignFile.Instance.PartInfo.IsContinuous ? EditorControl.EditorSurfaceInstance.CurrentSelectedLabelNumber : 0;
                var selectedDualEntities = dualEntityListModel[currentLabelIndex].DualEntities;
                int dualIndex = (int)dynamicProperties.GetDoubleProperty("TextEntity");
                dualEntitySettingsBaseModel.SelectedDualEntity = selectedDualEntities[dualIndex];
                OnPropertyChanged(nameof(CanAddObjects));
            }

            // Templates hide the delete button while a single entity is selected.
            if (IsTemplate)
                ShowDeleteButton = false;
            else
            {
                // The pattern reads as selectedEntity being RichTextEntity or BarcodeEntity, so
                // the button is hidden for a just-added text or barcode, and for any entity in
                // line mode.
                if ((JustAddedShape && selectedEntity is RichTextEntity or BarcodeEntity) || EditorControl.EditorSurfaceInstance.IsLineMode)
                {
                    ShowDeleteButton = false;
                }
                else
                {
                    // We could still potentially be in preview mode
                    if (_previewAreaContentPresenter is not { IsVisible: true })
                    {
                        ShowDeleteButton = true;
                    }
                }
            }
            var editorSurface = EditorControlInstance.EditorSurfaceInstance;
            // For row-count models, each zone container on label 0 of the first side is checked
            // against the printable zones of the current label. The first one whose entity count
            // differs from NumberOfRows updates it and saves the defaults, and the loop then
            // stops. With NumberOfRows 3 and a zone holding 4 entities, the value becomes 4.
            if (CurrentSettingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel model) 
            {
                var zones = LabelDesignFile.Instance?.UdfDesign?.FirstSide?.LabelContents[0]?.LabelEntities.OfType<ZoneContainerEntity>().ToList();

                if (!IsTemplate && zones != null && zones.Any())
                {
                    foreach (var zc in zones)
                    {
                        if (editorSurface.CurrentSelectedLabel.Zones.Any(z => z.Type == ZoneType.Printable && z.Id == zc.ZoneId) &&
                            model.NumberOfRows != zc.LabelEntities.Count)
                        {
                            model.NumberOfRows = zc.LabelEntities.Count;
                            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                            break;
                        }
                    }
                }
            }
        }
    }
}

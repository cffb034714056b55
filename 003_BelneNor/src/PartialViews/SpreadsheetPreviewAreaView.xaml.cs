using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.ViewModels;
using PE.BarcodeLibrary;
using PE.DataValidation;
using PE.Fonts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Renderers;
using CymeNia;
using CymeNia.BuildUDF;
using CymeNia.Common;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using System.Text;
using System.Windows.Input;

namespace BelneNor.PartialViews;

/// <summary>
/// View that previews the spreadsheet data to be applied to the selected entity
/// </summary>
public partial class SpreadsheetPreviewAreaView : InputPreviewAreaBase
{
    private ICommand? _cancelCommand;
    private readonly Action? _postApplyDataAction;
    private ViewModels.SpreadsheetData? _spreadsheetDataInstance;
    public EditorSurface EditorSurfaceInstance { get; }

    public ViewModels.SpreadsheetData? SpreadsheetDataInstance
    {
        get
        {
            return _spreadsheetDataInstance;
        }
        set
        {
            _spreadsheetDataInstance = value;
            UpdatePreviewArea();
        }
    }

    public string PreviewLabelString
    {
        get
        {
            if (SpreadsheetDataInstance?.DataTable is null)
            {
                return string.Empty;
            }

            if (SpreadsheetDataInstance.IsValid)
            {
                // Counts above 9999 are shown as an error message instead of the count; an empty
                // count falls to the same message.
                return !string.IsNullOrEmpty(SpreadsheetDataInstance?.LabelCount) && int.Parse(SpreadsheetDataInstance.LabelCount) <= 9999 ?
                    string.Format("SpreadsheetPropertyView_PreviewLabel".Localize(), SpreadsheetDataInstance?.LabelCount ?? "0") :
                    "SpreadsheetPreviewAreaView_LabelCountGreaterThanMax".Localize();
            }

            return "SpreadsheetPreviewAreaView_DataError".Localize();
        }
    }

    public string PreviewText
    {
        get
        {
            // Any failure while building the text is logged and an empty preview is shown, so a
            // bad row never breaks the binding.
            try
            {
                if (SpreadsheetDataInstance is null || !SpreadsheetDataInstance.IsValid)
                {
                    return string.Empty;
                }

                // The preview starts at the picker's selected start row, so its position in
                // StartRowPickerList is used as the table row index; -1 if the selected row is not
                // in the list.
                int rowIndex = SpreadsheetDataInstance.StartRowPickerList.IndexOf(SpreadsheetDataInstance.SelectedStartRow);
                RichTextDocument? richTextDoc = SpreadsheetDataInstance.DataTable.GetRow(rowIndex).ColumnData.ElementAtOrDefault(SpreadsheetDataInstance.SelectedColumnIndex);

                if (richTextDoc == null)
                {
                    return string.Empty;
                }

                StringBuilder labelsString = new(richTextDoc.Text);
                // A null LabelCount is treated as one label; a non-numeric value throws and is
                // caught below, leaving the preview empty.
                int uirowcount = int.Parse(SpreadsheetDataInstance.LabelCount ?? "1");
                // At most 10 rows are listed, and never more than the label count or the table
                // holds. Example: LabelCount "25" with 40 rows gives 10 names followed by ", ...".
                int rowCount = Math.Min(Math.Min(10, uirowcount), SpreadsheetDataInstance.DataTable.RowCount);

                for (int i = 1; i < rowCount; i++)
                {
                    // Rows are read from the start row onward; a null cell ends the preview early
                    // without the trailing ellipsis.
                    richTextDoc = SpreadsheetDataInstance.DataTable.GetRow(i + rowIndex).ColumnData.ElementAtOrDefault(SpreadsheetDataInstance.SelectedColumnIndex);

                    if (richTextDoc == null)
                    {
                        return labelsString.ToString();
                    }

                    labelsString.Append($", {richTextDoc.Text}");
                }

                // The ellipsis marks that more labels will be made than the preview lists.
                if (rowCount < uirowcount)
                {
                    labelsString.Append(", ...");
                }

                return labelsString.ToString();
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, $"There was an error creating the SpreadsheetPreviewArea text.");
            }

            return string.Empty;
        }
    }

    private PE.LabelEditor.Mobile.Shapes.ShapeBase? ShapeToSelect { get; set; }

    /// <summary>
    /// Gets command to be used for a cancel button
    /// </summary>
    public ICommand CancelCommand => _cancelCommand ??= new Command(
    () =>
    {
        WeakReferenceMessenger.Default.Send(new InputCancelledMessage());
    });

    /// <summary>
    /// The constructor
    /// </summary>
    /// <param name="entity">Label Entity</param>
    /// <param name="editorSurface">Editor surface</param>
    /// <param name="showInputTypesCommand">Command to show input types</param>
    /// <param name="postApplyDataDataAction">Action to run after the data has been applied</param>
    public SpreadsheetPreviewAreaView(EntityBase entity, EditorSurface editorSurface, ICommand showInputTypesCommand, Action? postApplyDataDataAction)
        : base(entity, editorSurface.SelectionPropertiesInstance, showInputTypesCommand)
    {
        EditorSurfaceInstance = editorSurface;
        _postApplyDataAction = postApplyDataDataAction;

        InitializeComponent();
        BindingContext = this;

        // Each data change replaces the instance; the setter already refreshes the preview, so the
        // following call refreshes it a second time.
        WeakReferenceMessenger.Default.Register<SpreadsheetDataChangedMessage>(this, (recipient, message) =>
        {
            SpreadsheetDataInstance = message.Value;
            UpdatePreviewArea();
        });

        // Announces that this preview exists so listeners can send the current spreadsheet data.
        WeakReferenceMessenger.Default.Send(new SpreadsheetPreviewCreatedMessage());

        // Need to give the Apply, Cancel button a chance to correctly align themselves
        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(250), () =>
        {
            InvalidateMeasure();
            return false;
        });
    }

    /// <inheritdoc/>
    public override void Cleanup(bool cleanViewModel = true)
    {
        base.Cleanup(cleanViewModel);
        // Unregistering here stops further data-change messages from reaching a view that has been
        // cleaned up.
        WeakReferenceMessenger.Default.Unregister<SpreadsheetDataChangedMessage>(this);

        if (cleanViewModel)
        {
            SpreadsheetDataInstance?.Cleanup();
        }
    }

    /// <summary>
    /// Apply the data to the first selected record
    /// </summary>
    public async Task<bool> ApplySpreadsheetData()
    {
        EntityBase entity = Entity;
        IDataBoundEntity? entityToSelect = entity as IDataBoundEntity;

        // Entities that cannot be data bound have nothing to apply; true lets the caller carry on
        // as if applied.
        if (entityToSelect == null)
        {
            return true;
        }

        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
        // The short delay gives the spinner a chance to appear before the heavy work starts on the
        // same thread.
        await Task.Delay(100);

        if (SpreadsheetDataInstance == null || SpreadsheetDataInstance.IsValid == false)
        {
            await Common.CustomNavigation.HideLoadingSpinner();
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "Error_InvalidInputDescription".Localize());
            // True is returned even for invalid data; the error is reported to the user by the
            // popup instead.
            return true;
        }

        try
        {
            try
            {
                // Invalid barcode values block the apply unless the user picks the confirming
                // button in the popup, whose callback sets this back to true.
                bool doApplySpreadsheet = true;

                if (entity is BarcodeEntity && !ValidateBarcodeData())
                {
                    doApplySpreadsheet = false;
                    await Common.CustomNavigation.HideLoadingSpinner();

                    await Common.CustomNavigation.OpenPopupMessage("InvalidBarcodeValues_Error".Localize(),
                        "InvalidBarcodeValues_ErrorMessage".Localize(),
                        "Modify".Localize(),
                        "CANCEL".Localize(),
                        true,
                        () =>
                        {
                            doApplySpreadsheet = true;
                        },
                        null,
                        true);

                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        Common.Analytics?.LogEvent("Error", "Invalid Barcode data");
                    });
                }

                // False tells the caller the data was not applied and the input should stay open.
                if (!doApplySpreadsheet)
                {
                    return false;
                }

                UdfDataScheme? existingDataScheme = null;
                if (entityToSelect.IsDataBound)
                {
                    existingDataScheme = LabelDesignFile.Instance.UdfDesign!.GetDataScheme(entityToSelect.DataSchemeId);
                }

                int labelNumber = EditorSurfaceInstance.CurrentSelectedLabelNumber;

                // Check to see if the UDF Data Scheme already exists and has been applied to the current label design.
                if (existingDataScheme?.TypeId == BoundDataTypeGuids.DatabaseData)
                {
                    try
                    {
                        if (existingDataScheme.DataAdapter is CsvAdapter csvAdapter)
                        {
                            // The existing adapter must detect delimiters the same way as new
                            // data, or the comparison could differ only by delimiter.
                            csvAdapter.SupportedAutoDetectDelimiters = ViewModels.SpreadsheetData.SupportedDelimiters;
                        }

                        // Do a dry-run for the new spreadsheet data to see if these were already applied to the design.
                        UdfDataScheme dryRun = SerializedDataUtilities.CreateSpreadsheetDataScheme(LabelDesignFile.Instance.UdfDesign!, SpreadsheetDataInstance,
                            EditorSurfaceInstance.CurrentSelectedLabelNumber, false);

                        // This dry-run resulted in the exact same scheme, no need to re-apply.
                        if (SerializedDataUtilities.AreDataSchemesEqual(existingDataScheme, dryRun) == true
                            && SpreadsheetDataInstance.FileSelectionMade == false)
                        {
                            WeakReferenceMessenger.Default.Send(new SequenceCsvDateTimeAppliedMessage(Entity));
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(GetType(), e, $"Error trying to create spreadsheet data scheme when checking against existing scheme.");
                    }

                    // Reapplying keeps the data at the label where the existing scheme started,
                    // not at the currently selected label.
                    labelNumber = existingDataScheme.DataPlacement.StartLabelNumber;
                }

                Guid schemeId;
                List<IDataBoundEntity?> entitiesOnLabels;

                // All edits inside this block, and their undo items, are grouped as one change.
                using (IDisposable changeBlock = EditorSurfaceInstance.DeclareChangeBlock())
                {
                    CymeNia.BuildUDF.CreatedAndDeletedEntityModel entitiesRemoved = ObjectCopiesHelper.DeleteRelatedCopiedEntities(LabelDesignFile.Instance.UdfDesign!,
                        new EntityBase[] { SpreadsheetDataInstance.SelectedEntity! });

                    // Copies made from the selected entity are removed first and recorded, so undo
                    // restores them before the new data is placed.
                    EditorSurfaceInstance.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(entitiesRemoved.DeletedEntities, entitiesRemoved.CreatedEntities, entitiesRemoved.WasWireMarked));
                    UdfDataScheme dataScheme = SerializedDataUtilities.CreateSpreadsheetDataScheme(LabelDesignFile.Instance.UdfDesign!, SpreadsheetDataInstance, labelNumber, false);

                    List<DeletedEntity> deletedEntities = SerializedDataUtilities.ApplyData(dataScheme, LabelDesignFile.Instance.UdfDesign!, EditorSurfaceInstance.IsLineMode).ToList();
                    schemeId = dataScheme.SchemeId;

                    // I don't see why we need to delete the prototype and related entities every time we change data, at least not for bottom only fixed data.  Seemed to be
                    // problematic when the originals do not have wire marks and the coppied entities do.

                    // Only do this on CSVs or BWS Excels...we want to preserve these for regualar database and other data sources.
                    if ((DataBindingFactory.ConvertFromDelimitedTextAdapter == false && SpreadsheetDataInstance.SelectedEntity!.HasFixedDataSetKey() == false)
                        || (DataBindingFactory.ConvertFromBwsExcelAdapter == false && SpreadsheetDataInstance.SelectedEntity!.HasFixedDataSetKey() == false))
                    {
                        // Need this in line mode as we rely on it for the preview.
                        if (EditorSurfaceInstance.IsLineMode)
                        {
                            // In line mode the selected entity's own deletion is dropped because
                            // the preview relies on it; First throws if it is not in the list.
                            deletedEntities.Remove(deletedEntities.First(e => e.LabelEntity == SpreadsheetDataInstance.SelectedEntity!));
                        }

                        deletedEntities.AddRange(SerializedDataUtilities.RemovePrototypeAndRelatedEntities(SpreadsheetDataInstance.SelectedEntity!));
                    }

                    // Entities removed here must not have empty contents deleted again when
                    // redone.
                    deletedEntities.ForEach(de => de.DeleteEmptyContentsOnRedo = false);

                    // The scheme is fetched back from the design by id, so the undo item refers to
                    // the instance held by the design.
                    UdfDataScheme applyDataScheme = LabelDesignFile.Instance.UdfDesign!.GetDataScheme(schemeId);
                    EditorSurfaceInstance.PushUndoItem(new DeleteSelectionHistoryItem(deletedEntities));
                    // Cable-flag designs delete empty contents on redo; other default settings do
                    // not.
                    EditorSurfaceInstance.PushUndoItem(new AddDbDataSourceHistoryItem(LabelDesignFile.Instance.UdfDesign!, applyDataScheme, existingDataScheme)
                    {
                        DeleteEmptyContentsOnRedo = ParentOfType<Pages.EditorPage>()?.CurrentSettingsModel is DefaultSettingsCableFlagModel
                    });

                    entitiesOnLabels = Entity.ParentRegion!.GetDataAllBoundEntites(schemeId)
                        .Select(x => x as IDataBoundEntity).ToList();

                    var defaults = ParentOfType<Pages.EditorPage>()?.CurrentSettingsModel;

                    DefaultSettingsCableFlagModel? cableDefaults = defaults as DefaultSettingsCableFlagModel;

                    if (cableDefaults != null)
                    {
                        List<int> updateLabelNumbers = new();

                        foreach (EntityBase entityOnLabel in entitiesOnLabels.Cast<EntityBase>())
                        {
                            updateLabelNumbers.AddRange(EditorSurfaceInstance.ActiveRegion!.GetLabelEntityLabelContents(entityOnLabel));
                        }

                        // Distinct ensures each label is updated for cable-flag defaults only
                        // once, even when several bound entities share it.
                        foreach (int labelNumberToUpdate in updateLabelNumbers.Distinct())
                        {
                            IEnumerable<CymeNia.LabelEditor.CommandHistory.CreatedEntity> createdEntities =
                                cableDefaults.UpdateDesignForNewLabel(LabelDesignFile.Instance.PartInfo, LabelDesignFile.Instance.UdfDesign!, labelNumberToUpdate);

                            EditorSurfaceInstance.PushUndoItem(new CreateShapeHistoryItem(false, createdEntities));
                        }

                        // Remove this property, need to remove so we can tell when a user has entered a value in a cable flag...
                        foreach (IDataBoundEntity entity1 in entitiesOnLabels)
                        {
                            ((EntityWithDynamicProperties)entity1).RemoveStringProperty("IsAppDefaultText");
                        }
                    }
                    else if (defaults is DefaultSettingsPatchPanelModel or DefaultSettingsBreakerBoxModel)
                    {
                        // Remove this property, need to remove so we can tell when a user has entered a value in a cable flag...
                        ((EntityWithDynamicProperties)Entity).RemoveStringProperty("IsAppDefaultText");
                    }

                    _postApplyDataAction?.Invoke();
                }

                // Shapes are deselected before autofit and resizing so the refresh does not keep
                // selections on replaced shapes.
                EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
                EditorSurfaceInstance.UpdateDataBoundRichTextEntitiesBasedOnAutofitProperties(schemeId);
                EditorSurfaceInstance.ResizeContinuousFitToContentLabelContents();
                EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

                if (EditorSurfaceInstance.IsLineMode)
                {
                    // Line mode refreshes a second time after the first refresh.
                    EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
                }

                // Selection moves to the first bound entity on the currently selected label; it
                // stays null when none is there, and no shape is tapped.
                entityToSelect = (from x in entitiesOnLabels where EditorSurfaceInstance.ActiveRegion!.LabelContents[EditorSurfaceInstance.CurrentSelectedLabelNumber].LabelEntities!.
                    GetNonContainerEntities().Contains(x as EntityBase) select x).FirstOrDefault();

                Entity = entityToSelect as EntityBase;
                // The spreadsheet data is kept pointing at the entity now selected, since the
                // previous one may have been deleted.
                SpreadsheetDataInstance.SelectedEntity = Entity;
                ShapeToSelect = null;

                if (Entity != null)
                {
                    ShapeToSelect = EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(Entity);
                }

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    string screenName = "DataSource: ";
                    // FilePath is assumed non-null here; a failure inside the analytics callback
                    // is left to TryLogAnalytics.
                    string extension = Path.GetExtension(SpreadsheetDataInstance!.FilePath!).ToLower();

                    if (SpreadsheetDataInstance.IsCsv)
                    {
                        screenName += $"{extension}, Delimiter=<{SpreadsheetDataInstance.Delimiter}>, Tot Rows: {SpreadsheetDataInstance.StartRowPickerList.Count}, Selected Rows: {SpreadsheetDataInstance.LabelCount}, Order: {SpreadsheetDataInstance.SelectedOrder}";
                    }
                    else
                    {
                        screenName += $"{extension},  Tot Rows: {SpreadsheetDataInstance.StartRowPickerList.Count}, Selected Rows: {SpreadsheetDataInstance.LabelCount}, Order: {SpreadsheetDataInstance.SelectedOrder}";
                    }

                    Common.Analytics?.LogEvent("Editing", "Data Source Applied", screenName);
                });

                // Send notification to have the EditingToolbar marked as changed.
                WeakReferenceMessenger.Default.Send(new PE.LabelEditor.Mobile.Messages.EditorDesignChangedMessage());
                WeakReferenceMessenger.Default.Send(new SequenceCsvDateTimeAppliedMessage(Entity));

                // While a template runs, no shape tap is sent, so the selection is left unchanged.
                if (ShapeToSelect != null && !EditorSurfaceInstance.IsRunningTemplate)
                {
                    WeakReferenceMessenger.Default.Send(new PE.LabelEditor.Mobile.Messages.ShapeTappedMessage(EditorSurfaceInstance.CurrentSelectedLabel, ShapeToSelect));
                }

                return true;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, $"Error occurred in ApplySpreadsheetData.");

                // Any failure during apply is logged and reported, and false keeps the input open.
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "Error_InvalidInputDescription".Localize());
                return false;
            }
        }
        finally
        {
            // The spinner is hidden on every exit, including the early returns and the error paths
            // above.
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }

    private void UpdatePreviewArea()
    {
        // The label is blue and shown only for valid data with a count of 1 to 9999; otherwise it
        // is red and hidden. A non-numeric count throws here.
        PreviewLabel.Style = SpreadsheetDataInstance?.IsValid == true && !string.IsNullOrEmpty(SpreadsheetDataInstance?.LabelCount) && int.Parse(SpreadsheetDataInstance.LabelCount) <= 9999 ?
            (Style)Application.Current!.Resources["BlueInputPreviewTextStyle"] :
            (Style)Application.Current!.Resources["RedErrorTextLabelStyle"];

        OnPropertyChanged(nameof(PreviewLabelString));
        OnPropertyChanged(nameof(PreviewText));
        PreviewLabel.IsVisible = SpreadsheetDataInstance?.IsValid == true
            && !string.IsNullOrEmpty(SpreadsheetDataInstance?.LabelCount)
            && int.Parse(SpreadsheetDataInstance.LabelCount) <= 9999;
    }

    private bool ValidateBarcodeData()
    {
        bool returnValue = true;

        try
        {
            // Validation builds the same scheme that would be applied, so it checks exactly the
            // records that would be placed.
            UdfDataScheme dataScheme = SerializedDataUtilities.CreateSpreadsheetDataScheme(LabelDesignFile.Instance.UdfDesign!, SpreadsheetDataInstance!,
                EditorSurfaceInstance.CurrentSelectedLabelNumber, false);

            UdfDataTable dataTable = dataScheme.DataAdapter.GetDataTable(dataScheme.TableToUse, dataScheme);
            // A clone is filled with each value so testing leaves the real entity unchanged.
            BarcodeEntity entity = (BarcodeEntity)Entity.Clone();
            IRenderer renderer = RendererFactory.GetRenderer("9CA4BBBE-7CF5-441B-984D-BF378F122262");

            List<UdfDataRow> dataRows = dataTable.RowData.ToList();

            // Checking stops at the first record the renderer rejects; any exception also counts
            // as invalid.
            foreach (int index in dataScheme.SelectedRecords)
            {
                entity.Value = dataRows[index].GetData(SpreadsheetDataInstance!.SelectedColumnIndex).Text;

                if (!renderer.IsDataValid(entity))
                {
                    returnValue = false;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            ProxyLogger.Instance.Error(GetType(), e, $"Error occurred while trying to validate spreadsheet barcode data.");
            returnValue = false;
        }

        return returnValue;
    }
}

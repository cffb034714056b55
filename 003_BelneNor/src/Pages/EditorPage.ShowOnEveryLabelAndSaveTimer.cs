/*
 * Provides the editor page's handling for the option that copies objects to every label, along
 * with orientation changes, analytics, an autosave timer, label-set switching and app resume.
 * Turning the option on walks the selected label's objects and makes copies on other labels, or
 * deletes them for one grouped text line. Each copy or deletion is pushed as an undo item inside
 * one change block. The autosave timer is driven by two fields: the tick records whether it was
 * told to stop, and the resume method only starts a new timer once the old one has ended.
 * Attribute dictionaries for date/time and barcode objects are built from a single label's
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BelneNor.BaseClasses;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelProperties;
using CymeNia.BuildUDF;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.DateTimeData;
using CymeNia.UDF.Extensions;
using CloudFileProvider.ServiceProxy;
using LabelContent = CymeNia.UDF.LabelContent;
using TemplateObjectHelper = CymeNia.UDF.TemplateObjectHelper;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// Turning the option on sets the page field and the design-file flag together, but only when
    /// the selected label holds a data-bound non-container object; with none, both flags keep their
    /// previous values. Turning it off clears both unconditionally.
    /// </summary>
    void OnShowOnEveryLabelToggled(bool toggleOn)
    {
        if (toggleOn) // turned on
        {
            foreach (EntityBase entity in EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel?.Region?.LabelEntities?.GetNonContainerEntities())
            {
                // The first data-bound object found is enough; the method returns at once without
                // looking at the rest.
                if (entity is IDataBoundEntity { IsDataBound: true })
                {
                    _copyNewObjectsToAllLabels = true;
                    LabelDesignFile.Instance.CopyObjectsToAllLabels = true;
                    return;
                }
            }
        }
        else // turned off
        {
            _copyNewObjectsToAllLabels = false;
            LabelDesignFile.Instance.CopyObjectsToAllLabels = false;
        }
    }

    /// <summary>
    /// Chooses the objects to copy, skips those that must not be copied, and for each remaining one
    /// creates copies on other labels with an undoable history item. For a grouped text line it
    /// deletes related copies instead.
    /// </summary>
    void TurnOnShowOnEveryLabelForAllObjects()
    {
        EditorSurface editorSurface = EditorControlInstance.EditorSurfaceInstance;
        // When any zone container on the selected label is wiremarked, nothing changes, not even
        // the copy flags.
        if (editorSurface.CurrentSelectedLabel.Region.LabelEntities.OfType<ZoneContainerEntity>().Any(z => z.IsWiremarked))
        {
            return; // Don't affect other objects if a wiremarked label is selected
        }


        // Under cable-flag settings the flags stay as they are, yet the copies below are still
        // created.
        if (CurrentSettingsModel is not DefaultSettingsCableFlagModel)
        {
            _copyNewObjectsToAllLabels = true;
            LabelDesignFile.Instance.CopyObjectsToAllLabels = true;
        }

        Guid? zoneId = null;
        int? lineToLookForLabelsInGroup = null;

        List<EntityBase> allObjectsToUpdate;
        // In line mode the candidates are the children of one label's zone containers; otherwise
        // they are all non-container objects of the active region.
        if (LabelDesignFile.Instance.IsLineMode)
        {
            int labelNumberToSearch = editorSurface.CurrentSelectedLabelNumber;
            RichTextEntity richText = editorSurface.GetCurrentlySelectedShape().LabelEntity as RichTextEntity;
            // When the selected label number is not below the count of label contents and the
            // selected shape is data-bound rich text, the last label whose zone container holds a
            // data-bound object is used instead. The search then switches to that label's first
            // data-bound object.
            if (labelNumberToSearch >= editorSurface.ActiveRegion.LabelContents.Count
                && richText != null
                && richText.IsDataBound)
            {
                var labelIfOneRowWasRemoved = editorSurface.ActiveRegion.LabelContents.LastOrDefault(lc => lc.LabelEntities.Any(le => le is ZoneContainerEntity zce && zce.LabelEntities.Any(e => e is IDataBoundEntity { IsDataBound: true })));
                if (labelIfOneRowWasRemoved is not null)
                {
                    labelNumberToSearch = labelIfOneRowWasRemoved.LabelNumber;
                    richText = labelIfOneRowWasRemoved.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault()?.LabelEntities.FirstOrDefault(e => e is IDataBoundEntity { IsDataBound: true }) as RichTextEntity;
                }
            }
            // The recorded zone id and line number mark a group; matching objects in the loop get
            // their copies deleted rather than created.
            if (richText is not null
                && richText.ParentZoneContainer is not null)
            {
                // If a date/time object is selected, we only want to affect the stacked lines that come from that date/time line
                zoneId = richText.ParentZoneContainer.ZoneId;
                lineToLookForLabelsInGroup = richText.LineNumber;
            }

            // Find looks up the label by its number, so the fallback above changes which label's
            // objects are gathered.
            allObjectsToUpdate = editorSurface.CurrentSelectedLabel.Region.LabelContents.Find(labelNumberToSearch)
                                             .LabelEntities.OfType<ZoneContainerEntity>()
                                             .SelectMany(zce => zce.LabelEntities).ToList();
        }
        else
        {
            allObjectsToUpdate = editorSurface.ActiveRegion.LabelEntities.GetNonContainerEntities().ToList();
        }

        // All deletions, copies and default-text removals share one change block, while each
        // object pushes its own undo item.
        using (editorSurface.DeclareChangeBlock())
        {
            List<EntityBase> changedEntities = new();
            foreach (EntityBase entity in allObjectsToUpdate)
            {
                // Only rich text on the recorded line inside the recorded zone matches; these are
                // never added to changedEntities.
                if (zoneId is not null
                    && entity is RichTextEntity { LineNumber: var lineNumber } textEntity
                    && lineNumber == lineToLookForLabelsInGroup
                    && textEntity.ParentZoneContainer.ZoneId == zoneId)
                {
                    CreatedAndDeletedEntityModel changesForDeleting = ObjectCopiesHelper.DeleteRelatedCopiedEntities(editorSurface.LabelDesign, new[] { entity });
                    editorSurface.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(changesForDeleting.DeletedEntities, changesForDeleting.CreatedEntities, changesForDeleting.WasWireMarked));
                    continue;
                }

                // Data-bound objects are skipped unless they are rich text that is a date/time
                // object; objects that are not data-bound go on to the next checks.
                if (entity is IDataBoundEntity { IsDataBound: true }
                    && (entity is not RichTextEntity { } t
                        || !t.IsDateTimeEntity(LabelDesignFile.Instance.UdfDesign)))
                {
                    continue;
                }

                if (TemplateObjectHelper.IsStatic(entity)
                    || entity.HasIsAppDefaultTextKey()) // Do not create copies of appdefault text objects or objects that don't exist on some labels
                {
                    continue;
                }

                // When editing a template, barcodes, polylines and groups still holding their
                // template default value are skipped, as is rich text with empty text.
                if (IsTemplate)
                {
                    if (entity is BarcodeEntity { } b && b.IsTemplateEntityWithDefaultValue())
                    {
                        continue;
                    }

                    if (entity is RichTextEntity { } rt && string.IsNullOrEmpty(rt.Value.Text))
                    {
                        continue;
                    }

                    if (entity is PolyPolyLineEntity { } ppl && ppl.IsTemplateEntityWithDefaultValue())
                    {
                        continue;
                    }

                    if (entity is GroupEntity { } g && g.IsTemplateEntityWithDefaultValue())
                    {
                        continue;
                    }
                }

                // The start label and affected label numbers are computed right after the copy and
                // captured in the undo callback. Undoing can then remove template placeholders on
                // exactly those labels.
                CreatedAndDeletedEntityModel changes = entity.TurnOnObjectCopyToAllLabels(editorSurface);
                //Use the following when deleting the object for the provided labels
                int startLabelNbr = entity.ParentRegion.LabelContents.FindLabelEntity(entity).StartLabelNbr;
                IList<int> affectedLabels = ObjectCopiesHelper.GetAffectedLabelNumbersForEveryX(startLabelNbr, 1, entity.ParentRegion.LabelContents.Count);
                editorSurface.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(changes.DeletedEntities, changes.CreatedEntities,
                                                                                  changes.WasWireMarked,
                                                                                  () => RemoveTemplatePlaceholdersForCopiedObject(editorSurface, entity, affectedLabels)));

                changedEntities.Add(entity);
            }

            // Under cable-flag settings, default text objects are removed only when at least one
            // object was copied in this pass.
            DefaultSettingsCableFlagModel currentModel = CurrentSettingsModel as DefaultSettingsCableFlagModel;
            if (changedEntities.Any()
                && currentModel is not null)
            {
                currentModel.RemoveDefaultTextObjectsAfterSoELIsTurnedOn(changedEntities, editorSurface.ActiveRegion.LabelContents);
            }
        }
    }
    
    /// <summary>
    /// Does nothing outside a running template or for a null object. On each affected label it
    /// removes entities sharing the copied object's template id. Among those, entities with dynamic
    /// properties are kept unless they still hold their template default value.
    /// </summary>
    public static void RemoveTemplatePlaceholdersForCopiedObject(EditorSurface editorSurface, EntityBase copiedObject, IList<int> affectedLabels)
    {
        if (!editorSurface.IsRunningTemplate
            || copiedObject is null)
        {
            return;
        }

        foreach (LabelContent label in editorSurface.ActiveRegion.LabelContents.Where(lc => affectedLabels.Contains(lc.LabelNumber)))
        {
            label.LabelEntities.RemoveEntities(e => e.TemplateObjectId == copiedObject!.TemplateObjectId
                                                   && (e is not EntityWithDynamicProperties { } entity
                                                       || entity.IsTemplateEntityWithDefaultValue()));
        }
    }

    /// <summary>
    /// Hides the slide views first, then clears the selection and the scrim, so the preview area
    /// ends up empty and undimmed.
    /// </summary>
    async Task OnClearPreviewArea()
    {
        await HideAllSlideViews();
        EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
        PreviewAreaDarkScrim.IsVisible = false;
    }

    /// <summary>
    /// is called when the mobile device detects an orientation change
    ///
    /// change the label size to the new orientation.
    /// </summary>
    void OnOrientationChanged()
    {
        // A fixed layout ignores orientation changes entirely.
        if (CurrentSettingsModel.IsLayoutFixed)
        {
            return;
        }

        if (EditorControl.EditorSurfaceInstance.IsLineMode && !IsReadOnly)
        {
            // The zone containers are captured before the label is rebuilt for the new part size,
            // and that same list is resized afterwards.
            List<ZoneContainerEntity> allLabelTextObjects = EditorControl.EditorSurfaceInstance.LabelDesign.Regions[0].LabelEntities.OfType<ZoneContainerEntity>().ToList();
            LabelPartInfo newPartInfo = EditorControl.EditorSurfaceInstance.PartInfo;
            EditorControl.EditorSurfaceInstance.UpdateLineModeLabelForPartChange(EditorControl.EditorSurfaceInstance.LabelDesign, newPartInfo);
            if (allLabelTextObjects.Count > 0
                && CurrentSettingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel { } supportsNumberOfRows)
            {
                // The default properties of the first zone container are computed once and applied
                // to every rich text in every container.
                DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(allLabelTextObjects[0].ZoneId);
                double newHeightNeededForAllRowsOfText = newPartInfo.GetFontHeightNeededToFitNumberOfRows(CurrentSettingsModel.Orientation, AppSettings.SavedFontName, supportsNumberOfRows.NumberOfRows);
                // Converts the needed height at 96 units per inch into points at 72 per inch; for
                // example 48 gives 48 / 96 × 72 = 36 points.
                defaultProperties.FontProperties.FontSize = newHeightNeededForAllRowsOfText / 96.0 * 72.0;
                foreach (ZoneContainerEntity zce in allLabelTextObjects)
                {
                    foreach (RichTextEntity rete in zce.LabelEntities.OfType<RichTextEntity>())
                    {
                        defaultProperties.Apply(rete);
                        rete.SetRichTextBoundsForZoneContainer();
                    }

                    zce.AddRemoveLinesToStackedText(true); // will remove the lines if the label size can't fit the text anymore
                    // Items are arranged only after lines have been added or removed, so positions
                    // reflect the final line count.
                    zce.ArrangeTextItems();
                }
            }

            // Line mode returns here, so the zone relocation below applies only outside line mode.
            CheckLabelsForOutOfZoneErrors(showErrorDialog: true); // will show a message if there are new or remaining errors
            return;
        }

        // Set when any object is moved, so the label shapes are refreshed once after all labels
        // are processed.
        bool isOutOfZone = false;
        // reorganize objects on the other orientation
        if (!IsReadOnly)
        {
            // Read-only designs skip this check and its dialog, but their objects are still
            // relocated below.
            CheckLabelsForOutOfZoneErrors(showErrorDialog: true); // will show a message if there are new or remaining errors
        }

        foreach (LabelContent label in LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents)
        {
            // Printable zones are computed per label from the design's part info.
            IList<RectangleF> boundsFromPartInfo = LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF((uint)CurrentAppType != 0, label); // get the printable zones from the size / orientation

            //check the elements on the label and see if a printable zone holds them
            //if none does, change their postion to an area that is printable
            foreach (EntityBase labelObject in label.LabelEntities.GetNonContainerEntities())
            {
                // Zones are tried nearest-centre first; an object that no zone holds is moved once,
                // into the nearest zone, and marks the design for a redraw. Frames are never moved.
                IList<RectangleF> zonesNearestFirst = labelObject.SortZonesByClosestCenterToEntityCenter(boundsFromPartInfo).ToList();
                // With no printable zones the object stays where it is, because All is never
                // evaluated on an empty list.
                if (!labelObject.IsFrame()
                    && zonesNearestFirst.Count > 0
                    && zonesNearestFirst.All(zone => labelObject.CheckIfEntityHasBoundsError(EditorControlInstance.EditorSurfaceInstance, zone)))
                {
                    FixEntityPositionAndRunErrorCheck(labelObject, zonesNearestFirst[0]);
                    isOutOfZone = true;
                }
            }
        }

        if (isOutOfZone)
        {
            // One redraw covers every object moved on any label.
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
        }
    }

    void CaptureEditorCloseAnalytics()
    {
        // Nothing is logged when no new fonts were found or the count is negative.
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            int newFontsAdded = GetNumberOfNewFontsFoundInLabelDesign();
            if (newFontsAdded <= 0)
            {
                return;
            }

            AnalyticsHelper.LogLabelEditorFontsAddedWhenLabelClosed(newFontsAdded);
        });
    }

    /// <summary>
    /// Gathers date/time rich text from a label, both placed directly and inside zone containers
    /// with wiremark duplicates excluded; Union drops objects found both ways. Returns null when
    /// there are none.
    /// </summary>
    Dictionary<string, string> GetDateTimeEntityAttributesForFirstLabel(LabelContent firstLabelContents)
    {
        var imagesOfWiremarkLabelObjects = firstLabelContents.LabelEntities.OfType<ZoneContainerEntity>()
                                         .Select(e => e.GetLabelObjectsWithoutWiremarkDuplicates().OfType<RichTextEntity>()).SelectMany(e => e);

        IList<RichTextEntity> allDateTimeRtObjects = firstLabelContents.LabelEntities.OfType<RichTextEntity>().Union(imagesOfWiremarkLabelObjects)
                                                                       .Where(e => e.IsDateTimeEntity(LabelDesignFile.Instance.UdfDesign)).ToList();

        if (allDateTimeRtObjects.Count == 0)
        {
            return null;
        }

        List<string> formatter = new();
        List<string> defaultToSystem = new();
        List<string> refreshOnOpen = new();
        List<string> refreshOnBeforePrint = new();
        // Each list gains one entry per object in the same order, so position n in every joined
        // string describes the same object; two objects give values such as "T;F".
        foreach (RichTextEntity richText in allDateTimeRtObjects)
        {
            UdfDataScheme dataScheme = LabelDesignFile.Instance.UdfDesign.GetDataScheme(richText.DataSchemeId);
            DateTimeDataAdapter dateTimeAdapter = (DateTimeDataAdapter)dataScheme.DataAdapter;
            formatter.Add(dateTimeAdapter.Expression.Format);
            // Keeps only the first character of each refresh setting's string form.
            refreshOnOpen.Add(dataScheme.RefreshDataWhenOpened.ToString()[0].ToString());
            refreshOnBeforePrint.Add(dataScheme.RefreshDataBeforePrinted.ToString()[0].ToString());
            // "T" is recorded when the adapter uses a custom date/time value, "F" otherwise.
            defaultToSystem.Add(dateTimeAdapter.UseCustomDateTimeValue ? "T" : "F");
        }

        string formatterStr = string.Join(";", formatter);
        string toggleStr = string.Join(";", defaultToSystem);
        string refreshOpenStr = string.Join(";", refreshOnOpen);
        string refreshPrintStr = string.Join(";", refreshOnBeforePrint);


        return new()
        {
            ["D"] = formatterStr,
            ["C"] = toggleStr,
            ["O"] = refreshOpenStr,
            ["P"] = refreshPrintStr
        };
    }

    /// <summary>
    /// Returns null when the label has no barcodes. Each attribute list is de-duplicated on its
    /// own, so the joined strings can differ in length and position n need not describe the same
    /// barcode across keys.
    /// </summary>
    Dictionary<string, string> GetBarcodeEntityAttributesForFirstLabel(LabelContent firstLabelContents)
    {
        IList<BarcodeEntity> barCodes = firstLabelContents.LabelEntities.OfType<BarcodeEntity>().ToList();
        if (barCodes.Count == 0)
        {
            return null;
        }

        IEnumerable<string> symbologies = barCodes.Select(r => r.BarcodeType.ToString()).Distinct();
        IEnumerable<double> densities = barCodes.Select(r => r.Density).Distinct();
        IEnumerable<double> ratios = barCodes.Select(r => r.Ratio).Distinct();
        IEnumerable<PositionPoint> humanReadableLocations = barCodes.Select(r => r.HumanReadableLocation).Distinct();
        IEnumerable<CheckDigitAlgorithm> checkDigitAlgorithm = barCodes.Select(r => r.CheckDigitAlgorithm).Distinct();

        string symbologyString = string.Join(";", symbologies);
        // Densities are written with three decimals, so 0.5 becomes "0.500", while ratios use
        // their default string form.
        string densityString = string.Join(";", densities.Select(d => d.ToString("F3")));
        string ratioString = string.Join(";", ratios);
        string humanReadableLocationString = string.Join(";", humanReadableLocations);
        string checkDigitString = string.Join(";", checkDigitAlgorithm);

        return new()
        {
            ["S"] = symbologyString,
            ["D"] = densityString,
            ["R"] = ratioString,
            ["H"] = humanReadableLocationString,
            ["C"] = checkDigitString
        };
    }

    /// <summary>
    /// will be called from the mobile timer to attempt to save the file
    /// <returns>true to continue the timer loop, false to end the timer loop</returns>
    /// </summary>
    bool PerformFileSaveOnTimer()
    {
        // Returning false ends the dispatcher timer; ResumeFileSaveTimer starts it again.
        _fileSaveTimerStopped = !_continueFileSaveTimer;

        // Read-only files, templates, or no pending changes skip the save, yet the timer keeps its
        // continue-or-stop decision.
        if (IsReadOnly
            || LabelDesignFile.Instance.IsTemplate
            || !_fileSaveNeeded)
        {
            return _continueFileSaveTimer;
        }

        // Saving waits until the user has been prompted for a default filename. The save is
        // started on a task that is not awaited, so the tick returns without waiting for it.
        if(_saveFileHelper.UserHasBeenPromptedForNewDefaultFilename)
        {
            Task.Factory.StartNew(async () =>
            {
                await SaveLabel(false);
            });
        }

        return _continueFileSaveTimer;
    }

    /// <summary>
    /// The tick records whether it was told to stop before returning. Calling this before that tick
    /// only keeps the running timer alive, while calling it after starts one new timer. This avoids
    /// two timers ticking every five seconds at once.
    /// </summary>
    void ResumeFileSaveTimer()
    {
        _continueFileSaveTimer = true;

        if (_fileSaveTimerStopped)
        {
            _fileSaveTimerStopped = false;
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }
    }
    
    /// <summary>
    /// Swaps the labels in the label editor between the standard wiremark labels and the patch panel wiremark labels.
    /// </summary>
    async Task OnSwitchToAlternateLabelSet()
    {
        // The flag is flipped and LabelSetText notified before reloading, so the load uses the
        // other label set.
        _isShowingPatchPanelWiremarkLabels = !_isShowingPatchPanelWiremarkLabels;
        OnPropertyChanged(nameof(LabelSetText));
        // The file service is fetched again right before the last opened file is reloaded.
        FileService = Common.GetInstance<ILocalFileService>();
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
        try
        {
            await LoadFile(LabelDesignFile.Instance, AppSettings.LastOpenedLabelPath, OpenFromLocation.DoNotTrack, true);
        }
        finally
        {
            // The spinner is hidden even when loading throws.
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }

    /// <summary>
    /// The project was having issues due to lines not being drawn after resuming the app
    /// Here were our findings:
    /// As long as the user
    /// 1. goes to edit page (content page) in normal mode
    /// 2. Doesn't change that operation mode
    /// 3. goes to another page
    /// 4. And then resumes the app We have to refresh the drawing canvas by calling EditorSurface.CurrentSelectedLabel.RefreshLabelShapes();
    /// There is nothing needed for failsafe mode since the canvas is removed
    /// And there is nothing needed for operationGuidance mode because they never leave the page (same logic as step 3, don't leave the page)
    /// </summary>
    public override Task OnAppResume()
    {
        base.OnAppResume();
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            try
            {
                // Only iOS refreshes the shapes; any missing surface or label makes this a no-op,
                // and exceptions are logged rather than rethrown.
                EditorControlInstance?.EditorSurfaceInstance?.CurrentSelectedLabel?.RefreshLabelShapes();
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error when refreshing label shapes.");
            }
        }

        return Task.CompletedTask;
    }
}

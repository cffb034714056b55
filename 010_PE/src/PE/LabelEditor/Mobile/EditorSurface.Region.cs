/*
 * Deletes or empties the selected entities of the active region and keeps the undo history, label
 * contents, zone containers and wiremarks consistent afterwards. Each delete path records a
 * history item (a value-cleared item or a delete-selection item) for the affected entities. Delete
 * paths push that item before removing anything, and clear paths push it once the values are
 * emptied. Linked copies, copies across zones and, on request, mirror-linked entities are pulled
 * into the same operation. If a region is left with no label contents, a fresh content 0 is
 * created, and in line mode the label is set up again. The autofit methods recompute rich text
 * bounds; in line mode they stop wiremarking on the affected zone containers, lay them out again
 * and then restart it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Renderers.AutoFit;
using PE.UDF.Extension_Methods;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile
{
public partial class EditorSurface
{
#region Methods

/// <summary>
/// Deletes the selection, or only empties its values when onlyClearData is set or any entity
/// carries a fixed data set key. It ends by resizing continuous fit-to-content labels and redrawing
/// the label's shapes.
/// </summary>
public void DeleteSelectedObjects(bool onlyClearData = false, bool includeMirrorLinkedTextEntities = false, bool removeEmptyLabels = true)
{
    var labelSurface = FindLabelSurfaceInChildren(CurrentSelectedLabelNumber);
    var label = labelSurface?.MainSurface.Labels.FirstOrDefault(l => l.Region == ActiveRegion);

    // Zone containers themselves are never deleted here, only the entities inside them.
    var entitiesToDelete = SelectionManager.GetSelectedEntities(ActiveRegion).Where(e => !(e is ZoneContainerEntity)).ToList();
    bool isWiremarked = false;

    // Returning here skips the resize and refresh at the end, since nothing changed.
    if (!entitiesToDelete.Any()) return;

    // Both queries are deferred and only run during the unions below, so copies of copies are not
    // followed further.
    var objectCopiesAcrossZonesEntities = from entity in entitiesToDelete where entity.IsEntityObjectCopyAcrossZones() from relatedEntity in entity.GetRelatedCopiedObjects() select relatedEntity;
    var objectCopiesEntities = from entity in entitiesToDelete where entity.IsEntityObjectCopied() from relatedEntity in LabelDesign.GetRelatedEntities(entity) select relatedEntity;

    entitiesToDelete = entitiesToDelete.Union(objectCopiesAcrossZonesEntities).Distinct().ToList();
    entitiesToDelete = entitiesToDelete.Union(objectCopiesEntities).Distinct().ToList();

    // The wiremark flag comes from the first entity's parent alone and is applied to every rich
    // text cleared later.
    if (entitiesToDelete.Count > 0 && entitiesToDelete.First().Parent is ZoneContainerEntity)
        isWiremarked = ((ZoneContainerEntity)entitiesToDelete.First().Parent).IsWiremarked;


    // If even one entity has a fixed data set key, the whole selection is emptied rather than
    // removed, and onlyClearData and the mirror option are not consulted. Only rich text entities
    // are touched on this path.
    if (entitiesToDelete.Any(e => e.HasFixedDataSetKey()))
    {
        var itemCleared = new List<ValueClearedHistoryItem.ClearedEntity>();

        foreach (var entity in entitiesToDelete)
        {
            if (entity is RichTextEntity richText)
            {
                var labels = ActiveRegion.GetLabelEntityLabelContents(entity);
                if (labels.Count > 0)
                {
                    // Only the first label content holding the entity is recorded. An entity that
                    // appears on no label content is still emptied, but its old value is not kept
                    // for undo.
                    itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, entity, labels.First(), richText.ParentZoneContainer?.ZoneId));
                }
                richText.Value.Text = string.Empty;
                richText.DataSchemeId = Guid.Empty;
            }
        }

        // Pushed after the texts are already empty, so the history item relies on the values
        // captured in each ClearedEntity.
        PushUndoItem(new ValueClearedHistoryItem(itemCleared) { DeleteEmptyContentsOnRedo = false });
    }
    else
    {

        if (includeMirrorLinkedTextEntities)
        {
            var mirrorEntities = new List<EntityBase>();

            foreach (var entity in entitiesToDelete)
            {
                if (entity.HasMirrorLinkedEntitiesKey())
                {
                    // This cast requires every entity with a mirror link key to be an
                    // EntityWithDynamicProperties; otherwise it throws.
                    mirrorEntities.Add((EntityWithDynamicProperties)entity);
                    mirrorEntities.AddRange(ActiveRegion.GetAllMirrorLinkedEntities(entity));
                }
            }
            entitiesToDelete = entitiesToDelete.Union(mirrorEntities).ToList();
        }

        if (onlyClearData)
        {
            var itemCleared = new List<ValueClearedHistoryItem.ClearedEntity>();
            foreach (var entity in entitiesToDelete)
            {
                if (entity is RichTextEntity richText)
                {
                    var labels = ActiveRegion.GetLabelEntityLabelContents(richText);
                    if (labels.Count > 0)
                    {
                        itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, richText, labels.First(), richText.ParentZoneContainer?.ZoneId));
                    }

                    richText.Value.Text = string.Empty;
                    richText.DataSchemeId = Guid.Empty;
                    // In line mode the emptied text must be resized to fit its zone container, or
                    // the container keeps the old line size.
                    if (IsLineMode) richText.SetRichTextBoundsForZoneContainer();

                    // Update wiremark
                    if (isWiremarked)
                    {
                        // Wiremark copies of this text are refreshed so they also show the empty
                        // value.
                        richText.ParentZoneContainer.UpdateWiremarkLinkedEntitiesText(richText);
                    }
                }
                else if (entity is BarcodeEntity barcode)
                {
                    var labels = ActiveRegion.GetLabelEntityLabelContents(barcode);
                    if (labels.Count > 0)
                    {
                        itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, barcode, labels.First()));
                    }
                    barcode.Value = string.Empty;
                    barcode.DataSchemeId = Guid.Empty;
                }
            }

            PushUndoItem(new ValueClearedHistoryItem(itemCleared) { DeleteEmptyContentsOnRedo = false });
        }
        else

        {
            // In line mode, entities are enumerated through their zone containers, so entities
            // sitting directly on a label content are not found. The line number of the last
            // original text is kept only for wiremarked zones.
            var entitiesInfo = IsLineMode ? from labelContent in ActiveRegion.LabelContents
                                            from zoneEntity in labelContent.LabelEntities.OfType<ZoneContainerEntity>()
                                            from entity in zoneEntity.LabelEntities
                                            select new EntityInfo(entity, labelContent.LabelNumber, zoneEntity.ZoneId, !zoneEntity.IsWiremarked ? null : zoneEntity.LineNumberOfLastOriginalText)
                                            : from labelContent in ActiveRegion.LabelContents
                                              from entity in labelContent.LabelEntities
                                              select new EntityInfo(entity, labelContent.LabelNumber);

            // Each deleted entity keeps its label number and zone so that undo can put it back in
            // place. A selected entity that is not found in any label content gets no record.
            var items = (from x in entitiesInfo
                         where entitiesToDelete.Contains(x.Entity)
                         let z = new DeletedEntity(x.Entity, ActiveRegion, x.LabelNumber, x.ZoneId, x.LineNumberOfLastOriginalText) { DeleteEmptyContentsOnRedo = false }
                         select z).ToArray();
            // The history item is pushed before the removal, while the entities are still part of
            // the region.
            PushUndoItem(new DeleteSelectionHistoryItem(items));

            ActiveRegion.RemoveLabelEntites(entitiesToDelete, removeEmptyLabels);

            // If all labelcontents were removed, we will add an empty labelcontent to the region.
            if (ActiveRegion.LabelContents.Count < 1)
            {
                // A region must keep at least one label content, so an empty one numbered 0 is
                // added back.
                ActiveRegion.LabelContents.CreateLabelContent(0);
                if (IsLineMode)
                {
                    SetupLinemodeLabel(LabelDesign, PartInfo);
                }
            }
        }
    }
    // Runs after every path except the early return above.
    ResizeContinuousFitToContentLabelContents();
    // The label is null when no surface shows the active region; the refresh is then skipped.
    label?.DeselectAllShapes();
    label?.RefreshLabelShapes();
}

/// <summary>
/// Clear everything that is linked, both the copies and the copied object
/// </summary>
/// <param name="onlyClearData">delete all linked objects but those will not be deleted, only the values will be.</param>
public bool DeleteAllLinkedObjects(bool onlyClearData = false, bool includeMirrorLinkedTextEntities = false)
{
    bool isWiremarked = false;
    bool regionChanged = false;
    var labelSurface = FindLabelSurfaceInChildren(CurrentSelectedLabelNumber);
    var label = labelSurface?.MainSurface.Labels.FirstOrDefault(l => l.Region == ActiveRegion);

    // Only the first selected entity is used as the source of the links. Other selected entities
    // are affected only if they are linked to it.
    var firstEntity = SelectionManager.GetSelectedEntities(ActiveRegion).FirstOrDefault();

    // Bails out before any change when no label surface shows the active region.
    if (label is null) return false;

    if (firstEntity?.Parent is ZoneContainerEntity)
        isWiremarked = ((ZoneContainerEntity)firstEntity.Parent).IsWiremarked;

    // The label number is saved before deletion so it can be compared with the remaining count at
    // the end.
    int ln = label.LabelNumber;

    // Collects every entity, across all label contents, that is data-bound to the same source as
    // the first selected entity.
    var allLinkedEntities = Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(),
                                                               new[] { firstEntity }).ToList();

    // The selected entity itself may not be in the related set, so it is added to make sure it is
    // also cleared or deleted.
    if (!allLinkedEntities.Contains(firstEntity))
    {
        allLinkedEntities.Add(firstEntity);
    }

    if (allLinkedEntities.Any(e => e.HasFixedDataSetKey()))
    {
        var itemCleared = new List<ValueClearedHistoryItem.ClearedEntity>();
        foreach (var entity in allLinkedEntities)
        {
            if (entity.HasFixedDataSetKey())
            {
                if (entity is RichTextEntity richText)
                {
                    // First() requires each fixed-key rich text to sit on a label content;
                    // otherwise it throws.
                    itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, entity,
                        ActiveRegion.GetLabelEntityLabelContents(entity).First(), richText.ParentZoneContainer?.ZoneId));
                    richText.Value.Text = string.Empty;
                    richText.DataSchemeId = Guid.Empty;
                }
            }
        }

        PushUndoItem(new ValueClearedHistoryItem(itemCleared){DeleteEmptyContentsOnRedo = false});
    }
    else
    {
        if (includeMirrorLinkedTextEntities)
        {
            if (firstEntity.HasMirrorLinkedEntitiesKey())
            {
                var linkedMirrorItems = ActiveRegion.GetAllMirrorLinkedEntities(firstEntity).ToList();
                linkedMirrorItems.Add((EntityWithDynamicProperties)firstEntity);
                allLinkedEntities = allLinkedEntities.Union(linkedMirrorItems).ToList();
            }
        }


        if (allLinkedEntities.Count > 0)
        {
            if (onlyClearData)
            {
                var itemCleared = new List<ValueClearedHistoryItem.ClearedEntity>();
                // Casting in the foreach requires every linked entity to be an
                // EntityWithDynamicProperties.
                foreach (EntityWithDynamicProperties entity in allLinkedEntities)
                {
                    if (entity is RichTextEntity richText)
                    {
                        itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, entity, ActiveRegion.GetLabelEntityLabelContents(richText).First(), richText.ParentZoneContainer?.ZoneId));

                        // Clear text
                        richText.Value.Text = string.Empty;
                        richText.DataSchemeId = Guid.Empty;
                        // The shapes are told about the change at once because the entity stays in
                        // place and is not re-created.
                        NotifyShapesOfPropertyChange(new[] { richText });

                        // Update wiremark
                        if (isWiremarked && !richText.IsWiremarkGenerated())
                        {
                            richText.ParentZoneContainer.UpdateWiremarkLinkedEntitiesText(richText);
                        }

                        // Update vertical alignment
                        if (IsLineMode && richText.VerticalTextAlignment == UDF.Enumerations.VerticalAlignment.Center)
                        {
                            richText.ParentZoneContainer?.AddRemoveLinesToStackedText();
                            richText.ParentZoneContainer?.ArrangeTextItems();
                        }
                    }
                    else if (entity is BarcodeEntity barcode)
                    {
                        itemCleared.Add(new ValueClearedHistoryItem.ClearedEntity(ActiveRegion, entity,
                            ActiveRegion.GetLabelEntityLabelContents(barcode).First()));
                        barcode.Value = string.Empty;
                        barcode.DataSchemeId = Guid.Empty;
                    }
                }

                PushUndoItem(new ValueClearedHistoryItem(itemCleared){ DeleteEmptyContentsOnRedo = false });

                // Clearing can leave whole label contents empty; every index is checked and the
                // empty ones are dropped.
                ActiveRegion.RemoveEmptyLabelContents(Enumerable.Range(0, ActiveRegion.LabelContents.Count), false);

                // Remove zone containers that no longer belong to any label content
                var orphanedZoneContainers = ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>()
                    .Where(zce => !ActiveRegion.LabelContents.Any(lc => lc.LabelEntities.Contains(zce)))
                    .ToList();
                orphanedZoneContainers.ForEach(zce => ActiveRegion.LabelEntities.Remove(zce));
            }
            else

            {
                // Deleted-entity records are built before the removal, while each entity still
                // knows where it sits.
                PushUndoItem(new DeleteSelectionHistoryItem(allLinkedEntities.Select(e => e.CreateDeletedEntity(ActiveRegion))));

                ActiveRegion.RemoveLabelEntites(allLinkedEntities, true);
                // Removing entities can empty label contents, which are then dropped as well.
                ActiveRegion.RemoveEmptyLabelContents(Enumerable.Range(0, ActiveRegion.LabelContents.Count), false);
            }
        }
        // Clamps the selection to the last remaining label. For example, with label 4 selected and
        // 3 contents left, the selection becomes 2. With 0 left it becomes -1, and the block below
        // sets it back to 0.
        if (CurrentSelectedLabelNumber >= ActiveRegion.LabelContents.Count)
        {
            // if no labels remaining reduce CurrentSelectedLabelNumber
            CurrentSelectedLabelNumber = ActiveRegion.LabelContents.Count - 1; // reduce by one
            label.ResetLabelNumber(CurrentSelectedLabelNumber);
            regionChanged = true;
        }
    }

    // Reached on every path, including the fixed-key clear, so the region always ends with at
    // least one label content.
    if (ActiveRegion.LabelContents.Count < 1) // If all labelcontents were removed, we will add an empty labelcontent to the region.
    {
        ActiveRegion.LabelContents.CreateLabelContent(0);
        label.ResetLabelNumber(0);
        regionChanged = true;

        if (IsLineMode)
        {
            SetupLinemodeLabel(LabelDesign, PartInfo);
        }
    }

    label.DeselectAllShapes();
    label.RefreshLabelShapes();
    ResizeContinuousFitToContentLabelContents();

    // Wiremarks on the current label are turned on again after the shapes are refreshed.
    if (isWiremarked)
    {
        // wiremarkings for the current label need to be updated
        SetInitialLabelWiremarkModeOn();
    }
    // For example, if ln was 2 and only 2 contents remain (indices 0 and 1), the label that was
    // shown no longer exists, so the region counts as changed.
    if (ln > ActiveRegion.LabelContents.Count - 1) regionChanged = true;

    return regionChanged;
}

/// <summary>
/// Reapplies the autofit rules to all rich text bound to the given data scheme. Wiremark-generated
/// texts are left out, because restarting the wiremark rebuilds them.
/// </summary>
public void UpdateDataBoundRichTextEntitiesBasedOnAutofitProperties(Guid schemeId)
{
    var entities = ActiveRegion.GetDataAllBoundEntites(schemeId).Where(x => x is RichTextEntity rte && !rte.IsWiremarkGenerated()).ToList();
    var updatedZoneEntities = new List<ZoneContainerEntity>();
    var stoppedWireMarkingEntities = new List<ZoneContainerEntity>();

    if (IsLineMode)
    {
        // stop wiremark and update vertical alignment and line entities layout
        foreach (var entity in entities)
        {
            // In line mode every bound text is expected to sit inside a zone container. Each
            // container is handled once, and wiremarking is stopped so the relayout works on the
            // original texts only.
            var parent = entity.Parent as ZoneContainerEntity;
            if (!updatedZoneEntities.Contains(parent))
            {
                updatedZoneEntities.Add(parent);
                if (parent.IsWiremarked)
                {
                    stoppedWireMarkingEntities.Add(parent);
                    parent.StopWireMark(false);
                }
            }
        }
    }

    foreach (var entity in entities)
    {
        // update text entity
        UpdateRichtextEntityBasedOnAutofitProperties((RichTextEntity)entity);
    }

    if (IsLineMode)
    {
        // update vertical alignment and text layout
        foreach (var zoneEntity in updatedZoneEntities)
        {
            // The zone takes its vertical alignment from its first entity, but only when that
            // entity is a rich text.
            if (zoneEntity.LabelEntities.FirstOrDefault() is RichTextEntity entity) zoneEntity.VerticalAlignment = entity.VerticalTextAlignment;
            zoneEntity.AddRemoveLinesToStackedText();
            zoneEntity.ArrangeTextItems();
        }

        // restart wiremark
        foreach (var zoneEntity in stoppedWireMarkingEntities)
        {
            zoneEntity.StartWireMark();
            for (int i = 0; i <= zoneEntity.LineNumberOfLastOriginalText; i++)
            {
                var entity = zoneEntity.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(rte => rte.LineNumber == i);
                if (entity != null) zoneEntity.UpdateWiremarkLinkedEntitiesText(entity);
            }
        }

    }
    else
        ResizeContinuousFitToContentLabelContents();
}

/// <summary>
/// Chooses one of three ways to size a single text. In line mode it fits the zone container's line,
/// for an autofit text it scales the text into its fixed bounds, and otherwise it sizes the bounds
/// to the text.
/// </summary>
public void UpdateRichtextEntityBasedOnAutofitProperties(RichTextEntity richtextEntity)
{
    if (richtextEntity == null) return;

    if (IsLineMode && richtextEntity.ParentZoneContainer != null)
    {
        richtextEntity.SetRichTextBoundsForZoneContainer();
        richtextEntity.ParentZoneContainer.AddRemoveLinesToStackedText();
        richtextEntity.ParentZoneContainer.ArrangeTextItems();
    }
    else if (!IsLineMode && richtextEntity.AutoFit)
    {
        // The bounds are stored in inches, but the autofit engine works in dots, so they are
        // converted before the call.
        var bounds = richtextEntity.GetBounds().InchesToDots();
        AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richtextEntity, richtextEntity.Value, new SizeF((float)bounds.Width, (float)bounds.Height));
    }
    else
    {
        var renderer = PE.Renderers.RendererFactory.GetRenderer(richtextEntity.ShapeTypeId);
        // The renderer measures the text in dots, and the result is converted back to inches
        // before it is stored as the new bounds.
        var proposedBounds = renderer.CalculateBounds(richtextEntity);
        var newSizeInch = proposedBounds.DotsToInches();
        richtextEntity.SetBounds(newSizeInch);
    }
}
#endregion
}
}

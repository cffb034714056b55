/*
 * Normalizes zone container entities in a label design so that each zone holds a consistent,
 * line-numbered stack of rich text entities, in two variants (BWS and LM6). The public methods
 * hand off to a private manipulate method that works in a fixed order. It first replaces rich text
 * object copies inside zones with fresh entities that share a copy-set id. Then, for each region,
 * it picks a populated template zone for every zone id found in the first label content, building
 * one from the label part when none exists. Next it walks every label content: it moves zones to
 * the part's bounds, queues zones that map to user-defined part zones for removal, swaps empty
 * zones for cleared clones of the template, and lays out populated zones. Last, it removes the
 * queued entities and any empty label contents.
 */
using CymeNia.Common.ExtensionMethods;
using PE.LabelProperties;
using PE.Renderers;
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using PointF = System.Drawing.PointF;
using CymeNia.UDF.Extensions;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile;

namespace BelneNor.Helpers
{
    /// <summary>
    /// Holds no fields, so every method works only on the design and entities passed in and changes
    /// them in place.
    /// </summary>
    public static class UpdateZoneContainerEntitiesHelper
    {
        /// <summary>
        /// Passes its arguments by name to the BWS manipulation. A null design throws. With a null
        /// part, no zone is rebuilt from the part and no zone position is reset to part bounds.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForBWS(Design design, LabelPartInfo? part, bool isAutoSizeLabel, bool forceFixedSize = false)
        {
            ManipulateZoneContainerEntitiesForBWS(design, part: part, IsAutoSizeLabel: isAutoSizeLabel, forceFixedSize: forceFixedSize);
        }

        /// <summary>
        /// Runs the LM6 variant. Unlike BWS, it sets IsFixedSize on every kept zone, does not skip
        /// wiremarked zones, and fills vertical gaps between text lines with empty lines.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForLM6(Design design, LabelPartInfo? part, bool isAutoSizeLabel, bool forceFixedSize = false)
        {
            ManipulateZoneContainerEntitiesForLM6(design, part: part, IsAutoSizeLabel: isAutoSizeLabel, forceFixedSize: forceFixedSize);
        }

        /// <summary>
        /// Only zone containers held directly in a region's entities and flagged IsWiremarked are
        /// visited; each child flagged as object-copied has its copy properties stripped.
        /// Non-wiremarked zones are left as they are.
        /// </summary>
        public static void TurnOffObjectCopiesForWiremarkedZones(Design design)
        {
            foreach (var region in design.Regions)
            {
                foreach (var zone in region.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.IsWiremarked))
                {
                    foreach (var le in zone.LabelEntities.Where(l => l.IsEntityObjectCopied()))
                    {
                        le.RemoveObjectCopiedPropertiesFromEntity();
                    }
                }
            }
        }

        private static void ManipulateZoneContainerEntitiesForBWS(Design design, LabelPartInfo? part = null, bool IsAutoSizeLabel = false, bool forceFixedSize = false)
        {
            // The null check throws NullReferenceException explicitly, before any region is read.
            if (design == null)
            {
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            // A design with no zone container in any region is returned untouched; even the
            // object-copy replacement is skipped.
            if (!design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            // Parsed as (no override length on label 0 and not auto-size) or forceFixedSize.
            // Example: override null with auto-size false gives true; override set with force
            // false gives false; force true gives true whatever the rest. A missing label 0 makes
            // Find return null, which counts as no override.
            var isResizeableZones = design.Regions[0].LabelContents.Find(0)?.OverrideLabelLength == null && !IsAutoSizeLabel || forceFixedSize == true;

            // The pre-pass that moves loose rich text into zones runs only when the first region's
            // own entities include a RichTextEntity.
            if (design.Regions[0].LabelEntities.Any(x => x is CymeNia.UDF.RichTextEntity))
            {
                foreach (var region in design.Regions)
                {
                    foreach (var labelContent in region.LabelContents)
                    {
                        // Each label content's entities are split into zones and loose rich texts;
                        // entities of any other type are ignored here.
                        var zones = new List<ZoneContainerEntity>();
                        var richtexts = new List<RichTextEntity>();
                        ZoneContainerEntity? newZoneContainer = null;
                        RichTextEntity? newRichTextEntity = null;

                        foreach (var entity in labelContent.LabelEntities)
                        {
                            newZoneContainer = entity as ZoneContainerEntity;
                            newRichTextEntity = entity as RichTextEntity;

                            if (newZoneContainer != null)
                            {
                                zones.Add(newZoneContainer);
                            }
                            else if (newRichTextEntity != null)
                            {
                                richtexts.Add(newRichTextEntity);
                            }
                        }

                        foreach (var zone in zones)
                        {
                            // The zone is moved to the top-left of its ZoneBounds; the containment
                            // test below uses ZoneBounds rather than Position.
                            zone.Position = new System.Drawing.PointF((float)zone.ZoneBounds.X, (float)zone.ZoneBounds.Y);

                            // Loose texts are visited in line-number order, so those moved into a
                            // zone are appended in that order.
                            foreach (var rte in richtexts.OrderBy(x => x.LineNumber))
                            {
                                var matchingRTE = zone.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.LineNumber == rte.LineNumber);

                                // A blank loose text whose line number the zone already holds is
                                // deleted from the region instead of moved, so the zone's own line
                                // is kept.
                                if (matchingRTE != null && string.IsNullOrWhiteSpace(rte.Value.Text))
                                {
                                    region.RemoveLabelEntity(rte);
                                }
                                else if (zone.ZoneBounds.Contains(rte.GetBounds()))
                                {
                                    if (matchingRTE != null)
                                    {
                                        zone.RemoveLabelEntity(matchingRTE);
                                    }

                                    region.RemoveLabelEntity(rte);
                                    rte.Parent = zone;
                                    (zone.LabelEntities as ICollection<EntityBase>).Add(rte);
                                }
                            }

                            // A zone left with no children gets one empty placeholder at its
                            // origin, marked PreserveOnEmptyText so it survives empty-text
                            // cleanup.
                            if (zone.LabelEntities.Count() == 0)
                            {
                                RichTextEntity defaultRichTextEntity = new RichTextEntity();
                                defaultRichTextEntity.PreserveOnEmptyText = true;
                                defaultRichTextEntity.Position = new System.Drawing.PointF(zone.Position.X, zone.Position.Y);
                                defaultRichTextEntity.Parent = zone;
                                (zone.LabelEntities as ICollection<EntityBase>).Add(defaultRichTextEntity);
                            }
                        }
                    }
                }
            }

            // Copies isResizeableZones; this value is what gets written to IsFixedSize below.
            bool allowFixedSizeZones = isResizeableZones;
            // Copies are replaced before templates are chosen, so the templates and their clones
            // hold the replacement entities.
            ReplaceLineModeObjectCopiesBWS(design);
            foreach (var region in design.Regions)
            {
                // Maps each zone id to one template zone; the walk below swaps in the latest
                // populated zone it sees for that id.
                var newZoneContainers = new List<ZoneContainerEntity>();
                var entitiesToRemove = new List<EntityBase>();
                if (region.LabelContents.Any())
                {
                    // Zone ids come only from the first label content. ToList snapshots them
                    // because the loop body can create label contents and add entities.
                    foreach (var zoneId in region.LabelContents.First().LabelEntities.OfType<ZoneContainerEntity>().Select(z => z.ZoneId).ToList())
                    {
                        // The template for an id is the first label content, in collection order,
                        // holding a zone with that id and at least one child.
                        var currentLabelContentZone = region.LabelContents.FirstOrDefault(lc =>
                                                     lc.LabelEntities.OfType<ZoneContainerEntity>().Any(z =>
                                                         z.ZoneId == zoneId && z.LabelEntities.Count > 0));

                        ZoneContainerEntity resultZoneContainer = null;
                        // When no content has a populated zone with this id, a zone is built only
                        // if a part is given and the part lists a printable zone with the same id;
                        // otherwise the id is skipped.
                        if (currentLabelContentZone == null)
                        {
                            //no corresponding zone exists in zone image, so copy from other LabelContents
                            if (part != null)
                            {
                                //Check to see if a corresponding zone exists in the LabelPartInfo
                                if (!part.GetPrintableZoneBoundsInInchesForLabelContent().Where(z => z.ZoneID == zoneId).Any())
                                {
                                    //Zone is not part of the LabelPart, so a move operation from one label part to another apparently occurred.  If not, then something is wrong.
                                    continue;
                                }
                                else
                                {
                                    //Create the label content
                                    var newLabelContent = region.LabelContents.CreateLabelContent(0);
                                    // The zone with this id in the new label content is captured
                                    // before the default fill, so it can be swapped for the filled
                                    // one.
                                    var zceToRemove = newLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.ZoneId == zoneId).FirstOrDefault();

                                    //Populate the new LabelContent with default text info
                                    PE.LabelEditor.Mobile.LineModeHelper.CreateAndFillInitialTextForZoneContainer(0, region, (new DefaultProperties().Apply), part?.GetPrintableZoneBoundsInInchesForLabelContent().ToList());
                                    // After the fill, the populated zone with this id becomes the
                                    // template; if none was produced, nothing is added to the
                                    // region.
                                    resultZoneContainer = newLabelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                                    if (resultZoneContainer != null)
                                    {
                                        // A zone built from the part always gets IsFixedSize from
                                        // the computed flag, whether or not fixed size is forced.
                                        resultZoneContainer.IsFixedSize = allowFixedSizeZones;
                                        //remove zce from the label content that was created by the createtextentity method and add the new zce
                                        if (zceToRemove != null)
                                        {
                                            // The pre-fill container is removed and the populated
                                            // one is added under the new content's label number,
                                            // so that content holds one zone with this id.
                                            region.RemoveLabelEntity(zceToRemove);
                                        }
                                        region.AddLabelEntity(resultZoneContainer, newLabelContent.LabelNumber);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // First finds a match here because the lookup above chose this label
                            // content by the same condition.
                            resultZoneContainer = currentLabelContentZone.LabelEntities.OfType<ZoneContainerEntity>().First(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                            // Existing templates change IsFixedSize only when forced, and then the
                            // flag is true. Example: forceFixedSize true sets IsFixedSize true
                            // even with an override length.
                            if (forceFixedSize)
                            {
                                resultZoneContainer.IsFixedSize = allowFixedSizeZones;
                            }

                            // The template is laid out before any empty zone is cloned from it, so
                            // clones take its ordered lines.
                            OrderAndFillAndInitializeTextLinesBWS(resultZoneContainer);
                        }
                        newZoneContainers.Add(resultZoneContainer);
                    }
                }

                // Snapshot of the label contents, because the loop below removes and adds entities
                // in the region.
                List<LabelContent> labelContentWithLabelEntities = region.LabelContents.ToList();
                entitiesToRemove = new List<EntityBase>();

                foreach (var lce in labelContentWithLabelEntities)
                {
                    var currentZones = lce.LabelEntities.OfType<ZoneContainerEntity>().ToList();

                    // Zones take their part bounds before their children are processed; with no
                    // part they keep their position.
                    SetZoneContainerPosition(currentZones, part);

                    foreach (var zoneContainerEntity in currentZones)
                    {
                        // In the BWS variant, wiremarked zones get no fixed-size change, no
                        // cloning and no layout.
                        if (zoneContainerEntity.IsWiremarked)
                        {
                            continue;
                        }

                        // LineMode Existing ZoneContainer migration issue
                        // If we cannot find the matching Zone with ZoneId in LabelPart.Zones , then it means
                        // that Zone belongs to differnt LabelPart. This scenario is possible only when
                        // LineMode is enabled and there is a mismatch between LabelPart zone bounds and designer zone conatiners
                        // In this case we should not proceed further, instead we should just remove this entity from the globalLabelContent.LabelEntities.
                        if (part != null && part.Zones.Count > 1)
                        {
                            // Applies only when the part has more than one zone. A container whose
                            // id maps to a UserDefined part zone is queued for removal; ids the
                            // part doesn't list are kept.
                            var matchingZoneInLabelPart = part.Zones.FirstOrDefault(x => x.Id == zoneContainerEntity.ZoneId);
                            if (matchingZoneInLabelPart != null && matchingZoneInLabelPart.ZoneType == ZoneType.UserDefined)
                            {
                                entitiesToRemove.Add(zoneContainerEntity);
                                continue;
                            }
                        }

                        // As with templates, existing zones change IsFixedSize only when forced.
                        if (forceFixedSize)
                        {
                            zoneContainerEntity.IsFixedSize = allowFixedSizeZones;
                        }

                        // An empty zone is swapped for a cleared clone of its id's template, under
                        // the same label number. If there is no template, the empty zone stays.
                        if (zoneContainerEntity.LabelEntities.Count == 0)
                        {
                            var matchingZone = newZoneContainers.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (matchingZone != null)
                            {
                                var newZoneContainer = PE.LabelEditor.Mobile.LineModeHelper.CloneLineModeZoneContainerAndClearTextLines(matchingZone);
                                region.RemoveLabelEntity(zoneContainerEntity);
                                region.AddLabelEntity(newZoneContainer, labelNumber: lce.LabelNumber);
                            }
                        }
                        else
                        {
                            // Populated zones are laid out in place. First expects every populated
                            // zone id to have a template, meaning it appeared in the first label
                            // content; otherwise it throws InvalidOperationException.
                            OrderAndFillAndInitializeTextLinesBWS(zoneContainerEntity);
                            var matchingZone = newZoneContainers.First(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            // The populated zone replaces the template for its id. Example: zone A
                            // is populated in labels 0 and 1 and empty in 2, so label 2 gets a
                            // clone of label 1's A.
                            newZoneContainers.Remove(matchingZone);
                            newZoneContainers.Add(zoneContainerEntity);
                        }
                    }
                }

                // Queued removals run after the walk so the snapshot lists are not changed
                // mid-iteration; the flag asks the region to check for contents left empty.
                region.RemoveLabelEntites(entitiesToRemove, shouldCheckEmptyContent: true);

                // Passing every index from 0 to Count-1 asks the region to check every label
                // content for emptiness.
                region.RemoveEmptyLabelContents(Enumerable.Range(0, region.LabelContents.Count), false);
            }
        }

        /// <summary>
        /// Same flow as the BWS manipulation, with these differences: no rich-text pre-pass, no
        /// wiremark skip, gap-filling layout, and IsFixedSize set on every kept zone.
        /// </summary>
        private static void ManipulateZoneContainerEntitiesForLM6(Design design, LabelPartInfo? part = null, bool IsAutoSizeLabel = false, bool forceFixedSize = false)
        {
            if (design == null)
            {
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            if (!design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            // Label 0's override length feeds the same fixed-size calculation as in BWS; a missing
            // label 0 counts as no override.
            LabelContent currentLabelContent = design.Regions[0].LabelContents.Find(0);
            var isResizeableZones = currentLabelContent?.OverrideLabelLength == null && !IsAutoSizeLabel || forceFixedSize == true;
            // Copy replacement here always stamps the Array layout type.
            ReplaceLineModeObjectCopiesLM6(design);
            foreach (var region in design.Regions)
            {
                var newZoneContainers = new List<ZoneContainerEntity>();
                var entitiesToRemove = new List<EntityBase>();
                if (region.LabelContents.Any())
                {
                    foreach (var zoneId in region.LabelContents.First().LabelEntities.OfType<ZoneContainerEntity>().Select(z => z.ZoneId).ToList())
                    {
                        var currentLabelContentZone = region.LabelContents.FirstOrDefault(lc =>
                                                     lc.LabelEntities.OfType<ZoneContainerEntity>().Any(z =>
                                                         z.ZoneId == zoneId && z.LabelEntities.Count > 0));

                        ZoneContainerEntity resultZoneContainer = null;
                        if (currentLabelContentZone == null)
                        {
                            //no corresponding zone exists in zone image, so copy from other LabelContents
                            if (part != null)
                            {
                                //Check to see if a corresponding zone exists in the LabelPartInfo
                                if (!part.GetPrintableZoneBoundsInInchesForLabelContent().Where(z => z.ZoneID == zoneId).Any())
                                {
                                    //Zone is not part of the LabelPart, so a move operation from one label part to another apparently occurred.  If not, then something is wrong.
                                    continue;
                                }
                                else
                                {
                                    //Create the label content
                                    var newLabelContent = region.LabelContents.CreateLabelContent(0);
                                    var zceToRemove = newLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.ZoneId == zoneId).FirstOrDefault();

                                    //Populate the new LabelContent with default text info
                                    PE.LabelEditor.Mobile.LineModeHelper.CreateAndFillInitialTextForZoneContainer(0, region, (new DefaultProperties().Apply), part?.GetPrintableZoneBoundsInInchesForLabelContent().ToList());
                                    resultZoneContainer = newLabelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                                    if (resultZoneContainer != null)
                                    {
                                        // Zones built from the part take the computed fixed-size
                                        // flag directly.
                                        resultZoneContainer.IsFixedSize = isResizeableZones;
                                        //remove zce from the label content that was created by the createtextentity method and add the new zce
                                        if (zceToRemove != null)
                                        {
                                            region.RemoveLabelEntity(zceToRemove);
                                        }
                                        region.AddLabelEntity(resultZoneContainer, newLabelContent.LabelNumber);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // First finds a match because the enclosing lookup used the same
                            // condition.
                            resultZoneContainer = currentLabelContentZone.LabelEntities.OfType<ZoneContainerEntity>().First(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                            if (forceFixedSize)
                            {
                                resultZoneContainer.IsFixedSize = isResizeableZones;
                            }

                            // The LM6 layout inserts empty lines into vertical gaps, so templates
                            // and their later clones carry those filler lines.
                            OrderAndFillAndInitializeTextLinesLM6(resultZoneContainer);
                        }
                        newZoneContainers.Add(resultZoneContainer);
                    }
                }

                List<LabelContent> labelContentWithLabelEntities = region.LabelContents.ToList();
                entitiesToRemove = new List<EntityBase>();

                foreach (var lce in labelContentWithLabelEntities)
                {
                    var currentZones = lce.LabelEntities.OfType<ZoneContainerEntity>().ToList();

                    SetZoneContainerPosition(currentZones, part);

                    foreach (var zoneContainerEntity in currentZones)
                    {
                        // LineMode Existing ZoneContainer migration issue
                        // If we cannot find the matching Zone with ZoneId in LabelPart.Zones , then it means
                        // that Zone belongs to differnt LabelPart. This scenario is possible only when
                        // LineMode is enabled and there is a mismatch between LabelPart zone bounds and designer zone conatiners
                        // In this case we should not proceed further, instead we should just remove this entity from the globalLabelContent.LabelEntities.
                        if (part != null && part.Zones.Count > 1)
                        {
                            // Applies only to multi-zone parts: a container mapped to a
                            // UserDefined part zone is queued for removal and skipped.
                            var matchingZoneInLabelPart = part.Zones.FirstOrDefault(x => x.Id == zoneContainerEntity.ZoneId);
                            if (matchingZoneInLabelPart != null && matchingZoneInLabelPart.ZoneType == ZoneType.UserDefined)
                            {
                                entitiesToRemove.Add(zoneContainerEntity);
                                continue;
                            }
                        }

                        // Unlike BWS, every remaining zone, wiremarked ones included, gets
                        // IsFixedSize from the computed flag whether or not fixed size is forced.
                        zoneContainerEntity.IsFixedSize = isResizeableZones;

                        if (zoneContainerEntity.LabelEntities.Count == 0)
                        {
                            // An empty zone is swapped for a cleared clone of the template for its
                            // id; with no template it is left as is.
                            var matchingZone = newZoneContainers.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (matchingZone != null)
                            {
                                var newZoneContainer = PE.LabelEditor.Mobile.LineModeHelper.CloneLineModeZoneContainerAndClearTextLines(matchingZone);
                                region.RemoveLabelEntity(zoneContainerEntity);
                                region.AddLabelEntity(newZoneContainer, labelNumber: lce.LabelNumber);
                            }
                        }
                        else
                        {
                            // First expects the id to have a template from the first label
                            // content; the processed zone then becomes that id's template.
                            OrderAndFillAndInitializeTextLinesLM6(zoneContainerEntity);
                            var matchingZone = newZoneContainers.First(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            newZoneContainers.Remove(matchingZone);
                            newZoneContainers.Add(zoneContainerEntity);
                        }
                    }
                }

                region.RemoveLabelEntites(entitiesToRemove, shouldCheckEmptyContent: true);

                region.RemoveEmptyLabelContents(Enumerable.Range(0, region.LabelContents.Count), false);
            }
        }

        /// <summary>
        /// Lays out a zone's lines and pads vertical gaps with empty rich text lines. It plans
        /// insertions from the measured positions, balances them for top alignment, inserts them,
        /// then normalizes every line. The zone must have at least one child, because the last
        /// child is read by index.
        /// </summary>
        private static void OrderAndFillAndInitializeTextLinesLM6(ZoneContainerEntity zoneContainerEntity)
        {
            // Empty duplicates are dropped and items arranged first, so the gap measurements below
            // use the settled positions.
            zoneContainerEntity.RemoveEmptyDuplicateLines();

            zoneContainerEntity.ArrangeTextItems();

            double position = 0; //first text should always be put at the top of the zone, regardless of zero indexing or not zero indexing for line numbers
            // Gaps are measured from the top of the zone's bounds after rotation.
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();
            // Bottom edge of the zone. Example: rotated top 1.0 and height 0.5 give 1.5.
            var totalZoneHeight = rotatedBounds.Y + zoneContainerEntity.Height;
            var lastEntityVerticalSize = zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Position;
            // Space below the last child. Example: bottom 1.5 with the last child at y 1.2 and
            // height 0.1 leaves 0.2.
            var remainingSpace = totalZoneHeight - (lastEntityVerticalSize.Y + zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Height);
            // The line height is measured in dots for font size 11 and converted to inches; every
            // filler line uses it.
            var defaultLineHeight = GetLineHeight(11).DotsToInches();

            var firstEntity = true;
            var entitiesToInsert = new List<InsertEntityMetadata>();
            foreach (var richTextEntity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (firstEntity)
                {
                    var numberOfLines = CalculateNumberOfLinesToInsert(richTextEntity, rotatedBounds.Y, defaultLineHeight);
                    var remainingSpaceForLines = CalculateRemainingSpace(richTextEntity, rotatedBounds.Y);

                    if (numberOfLines > 0)
                    {
                        // The prepend entry's line number is one less than the first line's,
                        // floored at 0.
                        var lineNum = richTextEntity.LineNumber - 1 < 0 ? 0 : richTextEntity.LineNumber - 1;
                        entitiesToInsert.Add(new InsertEntityMetadata(lineNum, richTextEntity.ID, position, true));
                    }
                    // From here on, position tracks the bottom of the previous line.
                    position = richTextEntity.Position.Y + richTextEntity.Height;
                    firstEntity = false;
                }
                else
                {
                    var numberOfLines = CalculateNumberOfLinesToInsert(richTextEntity, position, defaultLineHeight);
                    for (int i = 0; i < numberOfLines; i++)
                    {
                        entitiesToInsert.Add(new InsertEntityMetadata(richTextEntity.LineNumber, richTextEntity.ID, position, true));
                        position = position + defaultLineHeight;
                    }
                    position = richTextEntity.Position.Y + richTextEntity.Height;
                }
            }

            // A non-wiremarked zone with more than one line height free below its last child gets
            // one trailing entry after the last index. The cast expects that child to be rich
            // text.
            if (!zoneContainerEntity.IsWiremarked && remainingSpace > defaultLineHeight)
            {
                var lastEntity = zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1] as RichTextEntity;
                entitiesToInsert.Add(new InsertEntityMetadata(zoneContainerEntity.LabelEntities.Count - 1, lastEntity.ID, position, false));
            }

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top)
            {
                int existingEntitesToTop = entitiesToInsert.Where(x => x.ShouldPrePendEntry == true && x.LineNumber == 0).Count();
                int desiredEntitiesToTop = entitiesToInsert.Where(x => x.ShouldPrePendEntry == false).Count();

                if (existingEntitesToTop != desiredEntitiesToTop)
                {
                    if (existingEntitesToTop > desiredEntitiesToTop)
                    {
                        var numToRemove = existingEntitesToTop - desiredEntitiesToTop;
                        // The loop runs numToRemove + 1 times, each time removing the first
                        // prepend entry in any line. Example: 3 existing and 1 desired removes
                        // three. Removing a null found entry has no effect.
                        for (int i = 0; i <= numToRemove; ++i)
                        {
                            entitiesToInsert.Remove(entitiesToInsert.Where(x => x.ShouldPrePendEntry == true).FirstOrDefault());
                        }
                    }
                    else
                    {
                        // This branch removes append entries, numToAdd of them. Example: 0
                        // existing and 1 desired removes the single trailing entry.
                        var numToAdd = desiredEntitiesToTop - existingEntitesToTop;
                        for (int i = 0; i < numToAdd; ++i)
                        {
                            entitiesToInsert.Remove(entitiesToInsert.Where(x => x.ShouldPrePendEntry == false).FirstOrDefault());
                        }
                    }
                }
            }

            foreach (var insertTuple in entitiesToInsert)
            {
                // The anchor is the line with the same number. If none exists and every line
                // number is greater, the zone's first child is used.
                var existingRichTextEntity = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.LineNumber == insertTuple.LineNumber);

                if (existingRichTextEntity == null && zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().All(x => x.LineNumber > insertTuple.LineNumber))
                {
                    existingRichTextEntity = zoneContainerEntity.LabelEntities[0] as RichTextEntity;
                }

                var newRichTextEntity = new RichTextEntity();
                // The new line sits at the zone's x and the planned y, with empty text and the
                // default line height.
                newRichTextEntity.Position = new System.Drawing.PointF(zoneContainerEntity.Position.X, (float)insertTuple.LineHeightInInches);
                newRichTextEntity.LineNumber = insertTuple.LineNumber;
                newRichTextEntity.Height = defaultLineHeight >= 0 ? defaultLineHeight : existingRichTextEntity.Height;
                newRichTextEntity.Value.Text = string.Empty;
                // The font size is set on the value, each paragraph and each run, so every level
                // of the new line's text carries the same size.
                newRichTextEntity.Value.Font.Size = 14.666666666666666;
                foreach (var para in newRichTextEntity.Value.Paragraphs)
                {
                    para.Font.Size = 14.666666666666666;
                    foreach (var run in para.Runs)
                    {
                        run.Font.Size = 14.666666666666666;
                    }
                }

                // A prepend entry is inserted at the anchor's index, pushing the anchor down; any
                // other entry is inserted just after it.
                int adjustablePosition = 1;
                if (insertTuple.ShouldPrePendEntry == true)
                {
                    adjustablePosition = 0;
                }
                zoneContainerEntity.LabelEntities.Insert(zoneContainerEntity.LabelEntities.IndexOf(existingRichTextEntity) + adjustablePosition, newRichTextEntity);
            }

            if (zoneContainerEntity.ContainsDuplicateLines())
            {
                zoneContainerEntity.RenumberLines();
            }

            // Every line is reparented to the zone unless it already has a parent and is
            // preserved, and every line is marked to survive empty text.
            foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.Parent == null || !rte.PreserveOnEmptyText)
                {
                    rte.Parent = zoneContainerEntity;
                    rte.PreserveOnEmptyText = true;
                }
                if (rte.VerticalTextAlignment != zoneContainerEntity.VerticalAlignment)
                {
                    rte.VerticalTextAlignment = zoneContainerEntity.VerticalAlignment;
                }

                // Text is measured unwrapped, then wrapping is turned on and the width is raised
                // to at least the zone's rotated width. The unwrapped height is used only when the
                // bounds left a zero height.
                var textMetric = PE.Renderers.CommonTextHelper.CalculateTextMetrics(rte.Value, TextWrapping.NoWrap, null);
                rte.IsWrapText = true;
                rte.SetRichTextBoundsForZoneContainer();
                rte.Width = Math.Max(rte.Width, zoneContainerEntity.RotatedBoundsInInches().Width);

                if (rte.Height == 0)
                {
                    rte.Height = textMetric.Height.DotsToInches();
                }
            }

            // Lines are placed to match their numbers, moved for bottom alignment, then arranged
            // again.
            zoneContainerEntity.AssignEntitiesToMatchLineNumbers();

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                zoneContainerEntity.MoveEntitiesForBottomAndTopAlignment();
            }

            zoneContainerEntity.ArrangeTextItems();

            // Wiremarked zones restart their wiremark after layout, which skips the add/remove
            // pass below.
            if (zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StopWireMark();
                zoneContainerEntity.StartWireMark();
            }
            else
            {
                // If the add/remove pass on stacked text reports a change, items are arranged
                // again.
                if (zoneContainerEntity.CompatibilityAddRemoveLinesToStackedText(true, false, false))
                {
                    zoneContainerEntity.ArrangeTextItems();
                }
            }
        }

        /// <summary>
        /// Same line normalization as the LM6 layout, but without gap filling. Renumbering happens
        /// before the per-line pass, and the add/remove pass is skipped for zones with
        /// IsFixedLineCountImplemented.
        /// </summary>
        private static void OrderAndFillAndInitializeTextLinesBWS(ZoneContainerEntity zoneContainerEntity)
        {
            zoneContainerEntity.RemoveEmptyDuplicateLines();

            if (zoneContainerEntity.ContainsDuplicateLines())
            {
                zoneContainerEntity.RenumberLines();
            }

            foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.Parent == null || !rte.PreserveOnEmptyText)
                {
                    rte.Parent = zoneContainerEntity;
                    rte.PreserveOnEmptyText = true;
                }
                if (rte.VerticalTextAlignment != zoneContainerEntity.VerticalAlignment)
                {
                    rte.VerticalTextAlignment = zoneContainerEntity.VerticalAlignment;
                }

                var textMetric = PE.Renderers.CommonTextHelper.CalculateTextMetrics(rte.Value, TextWrapping.NoWrap, null);
                rte.IsWrapText = true;
                rte.SetRichTextBoundsForZoneContainer();
                rte.Width = Math.Max(rte.Width, zoneContainerEntity.RotatedBoundsInInches().Width);

                if (rte.Height == 0)
                {
                    rte.Height = textMetric.Height.DotsToInches();
                }
            }

            zoneContainerEntity.AssignEntitiesToMatchLineNumbers();

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                zoneContainerEntity.MoveEntitiesForBottomAndTopAlignment();
            }

            zoneContainerEntity.ArrangeTextItems();

            if (zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StopWireMark();
                zoneContainerEntity.StartWireMark();
            }
            else
            {
                if (!zoneContainerEntity.IsFixedLineCountImplemented && zoneContainerEntity.CompatibilityAddRemoveLinesToStackedText(true, false, false))
                {
                    zoneContainerEntity.ArrangeTextItems();
                }
            }
        }

        /// <summary>
        /// Builds the zone's rectangle, rotates it about its centre by the zone's rotation, and
        /// counts lines against the rotated top.
        /// </summary>
        private static int CalculateNumberOfLinesToInsert(CymeNia.UDF.RichTextEntity richTextEntity, ZoneContainerEntity zce, double defaultLineHeight)
        {
            System.Drawing.RectangleF originalBounds = new System.Drawing.RectangleF(
                    zce.Position.X,
                    zce.Position.Y,
                    (float)zce.Width,
                    (float)zce.Height);

            //get rotated bounds
            var transform = new RotateTransform(zce.Rotation, originalBounds.GetCenter().X, originalBounds.GetCenter().Y);
            var rotatedBounds = transform.TransformBounds(originalBounds);
            return CalculateNumberOfLinesToInsert(richTextEntity, rotatedBounds.Y, defaultLineHeight);
        }

        private static int CalculateNumberOfLinesToInsert(CymeNia.UDF.RichTextEntity richTextEntity, double comparePosition, double defaultLineHeight)
        {
            // The gap is divided by the line height, rounded to 2 places, then floored, so 1.996
            // counts as 2. A zero line height yields Infinity or NaN, which fails the parse and
            // returns 0, as do counts beyond int range.
            var lineHeightsInGap = Math.Round(Math.Abs(richTextEntity.Position.Y - comparePosition) / defaultLineHeight, 2);
            int.TryParse((Math.Floor(lineHeightsInGap)).ToString(), out int retValue);
            return retValue;
        }

        private static double CalculateRemainingSpace(CymeNia.UDF.RichTextEntity richTextEntity, double comparePosition)
        {
            // Absolute vertical distance between the line and the compare position, rounded to 2
            // places.
            return Math.Round(Math.Abs(richTextEntity.Position.Y - comparePosition), 2);
        }

        /// <summary>
        /// Finds region-level rich texts present in more than one label content, excluding
        /// wiremark-generated ones, and stamps each with a new copy-set id and the Array layout.
        /// Zone children with the same ID are replaced by new entities carrying those properties.
        /// Each zone is then moved to its bounds origin, adjusted for rotation, cleared of
        /// duplicate line numbers and given at least one preserved line.
        /// </summary>
        private static void ReplaceLineModeObjectCopiesLM6(Design design)
        {
            List<RichTextEntity> objectCopies = new List<RichTextEntity>();

            // The index is shared across regions, so each region stamps only the copies it added
            // to the list.
            int i = 0;
            foreach (var region in design.Regions)
            {
                objectCopies.AddRange(region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(x => x.Contents.Count() > 1 && !x.IsWiremarkGenerated()).Distinct());
                for (; i < objectCopies.Count(); i++)
                {
                    var id = objectCopies[i].ID;
                    var firstContent = objectCopies[i].Contents.Min(x => x.LabelNumber);

                    if (objectCopies[i].Contents.Count() > 1)
                    {
                        _ = objectCopies[i].Contents.OrderBy(labelContent => labelContent.LabelNumber).Select(labelContent => labelContent.LabelNumber).ElementAt(1);
                    }

                    // Each collected copy gets its own new Guid, which replacements below reuse to
                    // tie them to that copy.
                    objectCopies[i].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    objectCopies[i].SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.Array.ToString());
                }

                foreach (var labelContent in region.LabelContents)
                {
                    var zones = new List<ZoneContainerEntity>();
                    var richtexts = new List<RichTextEntity>();
                    ZoneContainerEntity newZoneContainer = null;
                    RichTextEntity newRichTextEntity = null;

                    foreach (var entity in labelContent.LabelEntities)
                    {
                        newZoneContainer = entity as ZoneContainerEntity;
                        newRichTextEntity = entity as RichTextEntity;

                        if (newZoneContainer != null)
                        {
                            zones.Add(newZoneContainer);
                        }
                        else if (newRichTextEntity != null)
                        {
                            richtexts.Add(newRichTextEntity);
                        }
                    }

                    foreach (var zone in zones)
                    {
                        if (objectCopies.Any())
                        {
                            for (int j = 0; j < zone.LabelEntities.Count(); j++)
                            {
                                if (zone.LabelEntities[j] is RichTextEntity rte && rte is not null)
                                {
                                    var objectCopy = objectCopies.FirstOrDefault(x => x.ID == rte.ID);
                                    if (objectCopy != null)
                                    {
                                        // The replacement takes the original's slot at index j, so
                                        // the zone's child order is kept.
                                        var replacementEntity = new RichTextEntity();
                                        replacementEntity.SetProperty("ObjectCopiedSetIdKey", objectCopy.GetStringProperty("ObjectCopiedSetIdKey"));
                                        replacementEntity.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.Array.ToString());
                                        rte.CopyFields(replacementEntity, true);
                                        replacementEntity.Parent = zone;
                                        zone.LabelEntities[j] = replacementEntity;
                                    }
                                }
                            }
                        }

                        zone.Position = new System.Drawing.PointF((float)zone.ZoneBounds.X, (float)zone.ZoneBounds.Y);

                        zone.AdjustEntitiesBasedOnRotation();

                        var hash = new HashSet<int>();
                        var duplicateLines = zone.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();
                        for (int k = 0; k < duplicateLines.Count(); k++)
                        {
                            var existingRichTextEntityOfSameLine = duplicateLines.ElementAt(k) as RichTextEntity;
                            zone.LabelEntities.Remove(existingRichTextEntityOfSameLine);
                        }

                        zone.AssignEntitiesToMatchLineNumbers();

                        // An empty zone gets a preserved placeholder at its origin; otherwise
                        // every rich text child is marked preserved.
                        if (zone.LabelEntities.Count() == 0)
                        {
                            RichTextEntity defaultRichTextEntity = new RichTextEntity();
                            defaultRichTextEntity.PreserveOnEmptyText = true;
                            defaultRichTextEntity.Position = new System.Drawing.PointF(zone.Position.X, zone.Position.Y);
                            defaultRichTextEntity.Parent = zone;
                            (zone.LabelEntities as ICollection<EntityBase>).Add(defaultRichTextEntity);
                        }
                        else
                        {
                            foreach (var item in zone.LabelEntities.OfType<RichTextEntity>())
                            {
                                item.PreserveOnEmptyText = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the LM6 copy replacement, except that the layout type comes from the copy's
        /// CopyToAllLabels flag and is passed on to the replacements.
        /// </summary>
        private static void ReplaceLineModeObjectCopiesBWS(Design design)
        {
            List<RichTextEntity> objectCopies = new List<RichTextEntity>();

            int i = 0;
            foreach (var region in design.Regions)
            {
                objectCopies.AddRange(region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(x => x.Contents.Count() > 1 && !x.IsWiremarkGenerated()).Distinct());
                for (; i < objectCopies.Count(); i++)
                {
                    var id = objectCopies[i].ID;
                    var firstContent = objectCopies[i].Contents.Min(x => x.LabelNumber);

                    if (objectCopies[i].Contents.Count() > 1)
                    {
                        _ = objectCopies[i].Contents.OrderBy(labelContent => labelContent.LabelNumber).Select(labelContent => labelContent.LabelNumber).ElementAt(1);
                    }

                    objectCopies[i].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    // The layout type is decided before any zone child is replaced, since
                    // replacements read it from the copy.
                    SetObjectCopiedLayoutType(objectCopies[i]);
                }

                foreach (var labelContent in region.LabelContents)
                {
                    var zones = new List<ZoneContainerEntity>();
                    var richtexts = new List<RichTextEntity>();
                    ZoneContainerEntity newZoneContainer = null;
                    RichTextEntity newRichTextEntity = null;

                    foreach (var entity in labelContent.LabelEntities)
                    {
                        newZoneContainer = entity as ZoneContainerEntity;
                        newRichTextEntity = entity as RichTextEntity;

                        if (newZoneContainer != null)
                        {
                            zones.Add(newZoneContainer);
                        }
                        else if (newRichTextEntity != null)
                        {
                            richtexts.Add(newRichTextEntity);
                        }
                    }

                    foreach (var zone in zones)
                    {
                        if (objectCopies.Any())
                        {
                            for (int j = 0; j < zone.LabelEntities.Count(); j++)
                            {
                                if (zone.LabelEntities[j] is RichTextEntity rte && rte is not null)
                                {
                                    var objectCopy = objectCopies.FirstOrDefault(x => x.ID == rte.ID);
                                    if (objectCopy != null)
                                    {
                                        var replacementEntity = new RichTextEntity();
                                        replacementEntity.SetProperty("ObjectCopiedSetIdKey", objectCopy.GetStringProperty("ObjectCopiedSetIdKey"));
                                        // The replacement takes the copy's layout type, Mirror or
                                        // Array, rather than a fixed Array.
                                        replacementEntity.SetProperty("ObjectCopyLayoutType", objectCopy.GetStringProperty("ObjectCopyLayoutType"));
                                        rte.CopyFields(replacementEntity, true);
                                        replacementEntity.Parent = zone;
                                        zone.LabelEntities[j] = replacementEntity;
                                    }
                                }
                            }
                        }

                        zone.Position = new System.Drawing.PointF((float)zone.ZoneBounds.X, (float)zone.ZoneBounds.Y);

                        zone.AdjustEntitiesBasedOnRotation();

                        var hash = new HashSet<int>();
                        var duplicateLines = zone.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();
                        for (int k = 0; k < duplicateLines.Count(); k++)
                        {
                            var existingRichTextEntityOfSameLine = duplicateLines.ElementAt(k) as RichTextEntity;
                            zone.LabelEntities.Remove(existingRichTextEntityOfSameLine);
                        }

                        zone.AssignEntitiesToMatchLineNumbers();

                        if (zone.LabelEntities.Count() == 0)
                        {
                            RichTextEntity defaultRichTextEntity = new RichTextEntity();
                            defaultRichTextEntity.PreserveOnEmptyText = true;
                            defaultRichTextEntity.Position = new System.Drawing.PointF(zone.Position.X, zone.Position.Y);
                            defaultRichTextEntity.Parent = zone;
                            (zone.LabelEntities as ICollection<EntityBase>).Add(defaultRichTextEntity);
                        }
                        else
                        {
                            foreach (var item in zone.LabelEntities.OfType<RichTextEntity>())
                            {
                                item.PreserveOnEmptyText = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror is chosen only when the CopyToAllLabels key exists and is true; otherwise Array.
        /// The flag is then removed, so a second call on the same entity gives Array.
        /// </summary>
        private static void SetObjectCopiedLayoutType(EntityWithDynamicProperties entityWithDynamicProperty)
        {
            if (entityWithDynamicProperty.ContainsBooleanPropertyKey("CopyToAllLabels") && entityWithDynamicProperty.GetBoolProperty("CopyToAllLabels"))
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.Mirror.ToString());
            }
            else
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.Array.ToString());
            }

            entityWithDynamicProperty.RemoveBoolProperty("CopyToAllLabels");
        }

        /// <summary>
        /// Creates a throwaway text entity with the sample text "Wg" at the given font size and
        /// measures it with the renderer for its type. The result adds line spacing, 0 when unset,
        /// and is in renderer units, which callers convert with DotsToInches.
        /// </summary>
        private static double GetLineHeight(double fontSizeToMeasure = 10)
        {
            var defaultProperties = new DefaultProperties { FontProperties = { FontSize = fontSizeToMeasure } };
            var newRichTextEntityToMeasure = UdfObjectCreationHelper.CreateTextEntity(null, defaultProperties, new System.Drawing.RectangleF(0, 0, 0, 0), "Wg");
            var resultantSize = ((ITextRenderer)RendererFactory.GetRenderer(newRichTextEntityToMeasure.TypeId)).Measure(newRichTextEntityToMeasure);
            double lineSpacing = defaultProperties.RichTextProperties.LineSpacing ?? 0;
            return resultantSize.Height + lineSpacing;
        }

        private static void SetZoneContainerPosition(List<ZoneContainerEntity> zoneContainerList, LabelPartInfo? part)
        {
            if (part == null)
            {
                return;
            }
            // For each printable zone in the part, the first container with the same id moves to
            // that zone's bounds location; containers with no matching part zone keep their
            // position.
            foreach (var zoneInfo in part.GetPrintableZoneBoundsInInchesForLabelContent().ToList())
            {
                var matchingEntity = zoneContainerList.Where(z => z.ZoneId == zoneInfo.ZoneID).FirstOrDefault();
                if (matchingEntity != null)
                {
                    matchingEntity.Position = zoneInfo.Bounds.Location;
                }
            }
        }


        /// <summary>
        /// One planned filler line. LineNumber picks the anchor line, LineHeightInInches is the new
        /// line's y coordinate rather than a height, and ShouldPrePendEntry picks insertion before
        /// or after the anchor.
        /// </summary>
        private class InsertEntityMetadata
        {
            public int LineNumber { get; set; }

            public Guid MatchingEntityID { get; set; }

            public double LineHeightInInches { get; set; }

            public bool ShouldPrePendEntry { get; set; } //short-hand to determine if the text needs to be prepended to the existing line number (push the line number down) or appended (push the line number up)

            public InsertEntityMetadata(int lineNum, Guid matchingID, double lineHeight, bool shouldPrePend)
            {
                LineNumber = lineNum;
                MatchingEntityID = matchingID;
                LineHeightInInches = lineHeight;
                ShouldPrePendEntry = shouldPrePend;
            }

        }
    }
}

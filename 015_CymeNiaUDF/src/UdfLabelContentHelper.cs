using System;
using CymeNia.UDF.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
    public static class UdfLabelContentHelper
    {
        private const string CHICLET_COPY_TO_ALL = "ChicletCopyToAll";

        public static void CreateLabelContentsForData(this Design design, IList<int> affectedLabelNumbers, int? objectCopyStepNumber)
        {
            int startingLabelNumber = affectedLabelNumbers.Min();
            int endingLabelNumber = affectedLabelNumbers.Max();

            // Labels are only created when the object copies have a step number.
            // A step number above 1 moves the starting label back by one step so the copies are accounted for.
            if (objectCopyStepNumber != null && objectCopyStepNumber != 0)
            {
                if (objectCopyStepNumber > 1)
                {
                    // Example: affected labels 10 to 12 with step 3 start the check at label 7, so
                    // labels 7 to 12 are filled in. The first label is 0, so the start stops there.
                    startingLabelNumber = Math.Max(0, startingLabelNumber - (int)objectCopyStepNumber);
                }

                CreateLabelContentsForData(design, startingLabelNumber, endingLabelNumber);
            }
        }

        public static void CreateLabelContentsForData(this Design design, int startingLabelNumber, int endingLabelNumber)
        {
            bool isLineModeLayout = design.IsLineMode();
            IList<int> affectedLabelNumbers = new List<int>();
            foreach (Region region in design.Regions)
            {
                for (int i = startingLabelNumber; i <= endingLabelNumber; i++)
                {
                    LabelContent labelContent = region.LabelContents.Find(i);

                    // No label, need to add it
                    if (labelContent == null)
                    {
                        affectedLabelNumbers.Add(i);

                        // In line mode it is assumed that every line needs the same information so a new label is created based off the initial label's information.
                        if (isLineModeLayout)
                        {
                            // Every missing label copies the starting label, so the starting label
                            // must already exist in each region before this loop reaches later
                            // numbers.
                            region.LabelContents.InsertLabelFromLabel(region, startingLabelNumber, i);
                        }
                        else
                        {
                            // If there is no original entity copy data (line mode scenario above) then the label just needs to be created,
                            // on print, the program will fetch the data from the label that matches this label's label number.
                            region.LabelContents.CreateLabelContent(i);
                        }
                    }
                    // Label already exists in line mode: walk the zones of the starting label alongside the zones of this label.
                    else if (i > startingLabelNumber && isLineModeLayout)
                    {
                        // Find is called on the starting label for each later label; in line mode
                        // the starting label is created or found in the first pass, before this
                        // branch runs.
                        List<ZoneContainerEntity> containersInInitialLabelContent = region.LabelContents.Find(startingLabelNumber)
                                                                                          .LabelEntities.OfType<ZoneContainerEntity>().ToList();

                        List<ZoneContainerEntity> containersInCurrentLabelContent = labelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList();

                        int containerIndex = 0;
                        foreach (ZoneContainerEntity initialZone in containersInInitialLabelContent)
                        {
                            ZoneContainerEntity currentLabelZone = containersInCurrentLabelContent.ElementAt(containerIndex);

                            containerIndex++;
                        }
                    }
                }

                // If only one, then we need to create the empty label beneath it (This only applies to some LineMode configurations where a new empty label needs to be created after the original label)
                if (isLineModeLayout && region.GenerateEmptyLabelContents)
                {
                    // Checks the label right after the range, so a second call does not add it
                    // twice.
                    var labelContent = region.LabelContents.Find(endingLabelNumber + 1);
                    if (labelContent == null)
                    {
                        // The extra empty line is cloned from the starting label and recorded so
                        // it also gets object copies and template items.
                        region.LabelContents.InsertLabelFromLabel(region, startingLabelNumber, endingLabelNumber + 1);
                        affectedLabelNumbers.Add(endingLabelNumber + 1);
                    }
                }
            }

            // Copies run only after every region has its new labels, so copies that look up zones
            // in other labels find them.
            if (affectedLabelNumbers.Any())
            {
                foreach (Region region in design.Regions)
                {
                    AddObjectCopiesToNewlyCreatedLabels(region, affectedLabelNumbers);
                }
            }
            
            // Template items are added for the whole range even when no label was created.
            UdfObjectHelper.AddTemplateItemsToNewLabels(design, startingLabelNumber, endingLabelNumber, isLineModeLayout);
        }
        
        public static void CreateEmptyLabelContents(this Design design, int labelNumber)
        {
            IList<int> newlyCreatedLabelsList = new List<int>();

            foreach (Region region in design.Regions)
            {
                if (region.LabelContents.Find(labelNumber) == null)
                {
                    int count = 0;
                    do
                    {
                        region.LabelContents.CreateLabelContent(labelNumber + count);
                        newlyCreatedLabelsList.Add(labelNumber + count);
                        // Creates one label per column of the first side, from labelNumber up.
                        // Example: 3 columns and label 6 make labels 6, 7 and 8. The do/while
                        // always makes at least one label, even when the column count is zero or
                        // less.
                        count++;
                    } while (count <= design.FirstSide.PageProperties.ColumnsPerSheet - 1);
                }
            }

            if (newlyCreatedLabelsList.Any())
            {
                foreach (Region region in design.Regions)
                {
                    // Apply copied entities and wiremarking to the new labels
                    AddObjectCopiesToNewlyCreatedLabels(region, newlyCreatedLabelsList);

                    // Add Template Items to the new labels
                    UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, labelNumber, region.LabelContents.Count() - 1, region.OwnerDesign.IsLineMode());
                }
            }
        }

        /// <summary>
        /// Gets the step information related to the given object copy id from the first region that holds a copy with that id.
        /// Use the overloaded method if the region is known to get a more accurate result.
        /// </summary>
        /// <returns>A nullable integer value containing the step number of the object copy, -1 if no copy is found.</returns>
        public static int? GetStepInformation(this Design design, Guid objectCopiedId)
        {
            IList<EntityBase> objectCopiedEntities = new List<EntityBase>();
            Guid alwaysThere = Guid.Empty;

            foreach (Region region in design.Regions)
            {
                // Only the first one or two matching entities are collected, since two are enough
                // to work out a step and one gives its stored step.
                foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
                {
                    if (entity.GetObjectCopiedId(out alwaysThere))
                    {
                        if (alwaysThere == objectCopiedId)
                        {
                            objectCopiedEntities.Add(entity);
                            if (objectCopiedEntities.Count >= 2)
                            {
                                break;
                            }
                        }
                    }
                }

                // The first region that holds any match decides the result; later regions are not
                // searched.
                if (objectCopiedEntities.Count >= 2)
                {
                    return objectCopiedEntities.GetStepNumber();
                }
                else if (objectCopiedEntities.Count == 1)
                {
                    int? stepNumber;
                    objectCopiedEntities.FirstOrDefault().GetObjectCopiedStepNumber(out stepNumber);
                    return stepNumber;
                }
            }
            // -1 means no copy with this id exists in any region. A null result means a single
            // copy was found without a stored step.
            return -1;
        }

        /// <summary>
        /// Gets the step information related to the given object copy id within the region.
        /// </summary>
        /// <returns>A nullable integer value containing the step number of the object copy, -1 if no copy is found.</returns>
        public static int? GetObjectCopyStepInformationForRegion(this Region region, Guid objectCopiedId)
        {
            IList<EntityBase> objectCopiedEntities = new List<EntityBase>();
            Guid alwaysThere = Guid.Empty;

            foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
            {
                if (entity.GetObjectCopiedId(out alwaysThere))
                {
                    if (alwaysThere == objectCopiedId)
                    {
                        objectCopiedEntities.Add(entity);
                        if (objectCopiedEntities.Count >= 2)
                        {
                            break;
                        }
                    }
                }
            }

            if (objectCopiedEntities.Count >= 2)
            {
                return objectCopiedEntities.GetStepNumber();
            }
            else if (objectCopiedEntities.Count == 1)
            {
                int? stepNumber;
                objectCopiedEntities.FirstOrDefault().GetObjectCopiedStepNumber(out stepNumber);
                return stepNumber;
            }
            // -1 means no copy with this id exists in this region.
            return -1;
        }

        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, IEnumerable<EntityBase> newObjects)
        {
            List<DeletedEntity> deletedEntityList = new List<DeletedEntity>();
            DeletedEntity tempEntity;
            // if any of the items in newObjects have the same Line Number as the current ones then delete current ones . . . 
            foreach (LabelContent labelContent in region.LabelContents)
            {
                foreach (ZoneContainerEntity zoneContainerEntity in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    foreach (RichTextEntity entityBase in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().Where(x => newObjects.Contains(x)))
                    {
                        foreach (RichTextEntity delEntityBase in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().Where(x => !newObjects.Contains(x)))
                        {
                            // Existing rich text on the same line as a new object in the same zone
                            // is replaced, and every existing match is removed, not only the
                            // first.
                            if (entityBase.LineNumber == delEntityBase.LineNumber)
                            {
                                tempEntity = new DeletedEntity(delEntityBase, region, labelContent.LabelNumber, zoneContainerEntity.ZoneId);
                                deletedEntityList.Add(tempEntity);
                            }
                        }
                    }
                }
            }

            foreach (DeletedEntity d in deletedEntityList)
            {
                d.RemoveEntityFromRegion();
            }

            return deletedEntityList;
        }

        /// <summary>
        /// Returns one entry per copy id: the entities, the id, the layout type and the step. The
        /// step is -1 for all-label copies and comes from the region for every-X copies. Every-X
        /// entries come first, then all-label and across-zone entries.
        /// </summary>
        public static IList<Tuple<IList<EntityBase>, Guid, string, int?>> GetObjectCopyToAllAndXForRegion(this Region region)
        {
            List<Tuple<IList<EntityBase>, Guid, string, int?>> tempListing = new List<Tuple<IList<EntityBase>, Guid, string, int?>>();
            List<Tuple<IList<EntityBase>, Guid, string, int?>> listing = new List<Tuple<IList<EntityBase>, Guid, string, int?>>();
            Guid tempGuid = Guid.Empty;
            string copiedType = string.Empty;

            // Collect the CopyToAll entities across zones in the first label
            var firstLabel = region.LabelContents.FirstOrDefault();
            // Across-zone copies are gathered only from the first label and only when the design
            // is not in line mode.
            if (firstLabel != null && !region.OwnerDesign.IsLineMode())
            {
                foreach (EntityWithDynamicProperties entity in firstLabel.LabelEntities.OfType<EntityWithDynamicProperties>())
                {
                    if (entity.IsEntityObjectCopyAcrossZones() && entity.IsCopiedToAllLabels())
                    {
                        tempGuid = entity.GetAcrossZonesObjectCopyId();
                        var result = tempListing.Where(x => x.Item2 == tempGuid).FirstOrDefault();
                        if (result != null)
                        {
                            result.Item1.Add(entity);
                        }
                        else
                        {
                            var lbeList = new List<EntityBase>();
                            lbeList.Add(entity);
                            // Across-zone entries use their own type, so the AllLabels filters in
                            // the copy methods skip them.
                            tempListing.Add(new Tuple<IList<EntityBase>, Guid, string, int?>(lbeList, tempGuid, CHICLET_COPY_TO_ALL, -1));
                        }
                    }
                }
            }

            foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
            {
                // Entities with an id but no layout type, or with another layout type, are
                // ignored.
                if (entity.GetObjectCopiedId(out tempGuid) && entity.GetObjectCopiedLayoutType(out copiedType))
                {
                    if (copiedType == ObjectCopyLayoutType.AllLabels.ToString())
                    {
                        var result = tempListing.Where(x => x.Item2 == tempGuid).FirstOrDefault();
                        if (result != null)
                        {
                            result.Item1.Add(entity);
                        }
                        else
                        {
                            var lbeList = new List<EntityBase>();
                            lbeList.Add(entity);
                            tempListing.Add(new Tuple<IList<EntityBase>, Guid, string, int?>(lbeList, tempGuid, copiedType, -1));
                        }
                    }
                    else if (copiedType == ObjectCopyLayoutType.AllLabelsEveryX.ToString())
                    {
                        var result = tempListing.Where(x => x.Item2 == tempGuid).FirstOrDefault();
                        if (result != null)
                        {
                            result.Item1.Add(entity);
                        }
                        else
                        {
                            var lbeList = new List<EntityBase>();
                            lbeList.Add(entity);
                            tempListing.Add(new Tuple<IList<EntityBase>, Guid, string, int?>(lbeList, tempGuid, copiedType, -1));
                        }
                    }
                }
            }

            foreach(Tuple<IList<EntityBase>, Guid, string, int?> tuple in tempListing.Where(x => x.Item3 == ObjectCopyLayoutType.AllLabelsEveryX.ToString()))
            {
                var stepValue = region.GetObjectCopyStepInformationForRegion(tuple.Item2);
                listing.Add(new Tuple<IList<EntityBase>, Guid, string, int?>(tuple.Item1, tuple.Item2, tuple.Item3, stepValue));
            }

            foreach (Tuple<IList<EntityBase>, Guid, string, int?> tuple in tempListing.Where(x => x.Item3 == ObjectCopyLayoutType.AllLabels.ToString() || x.Item3 == CHICLET_COPY_TO_ALL))
            {
                listing.Add(tuple);
            }

            return listing;
        }

        /// <summary>
        /// This method deals with creating any duplicate label contents for line mode configurations
        /// </summary>
        public static void CreateDuplicateLineModeLabelContentsForData(Region region, int fromLabelIndex, int toLabelIndex, List<int> affectedNumbers)
        {
            LabelContent fromLabelContent = region.LabelContents.Find(fromLabelIndex);
            List<LabelContent> contentList = new List<LabelContent>();
            // Nothing is created when the source label is missing, so no affected label number is
            // added either.
            if (fromLabelContent == null) return;

            foreach (int labelNumber in affectedNumbers)
            {
                var labelContent = region.LabelContents.CreateLabelContent(labelNumber);
                if (fromLabelContent.OverrideLabelLength.HasValue) labelContent.OverrideLabelLength = fromLabelContent.OverrideLabelLength;

                contentList.Add(labelContent);
            }

            foreach (ZoneContainerEntity zoneContainer in fromLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
            {
                ZoneContainerEntity newZoneContainer;

                foreach(LabelContent content in contentList)
                {
                    // Each new label gets its own clone of each zone. Text is blanked and copy
                    // properties are removed so the clones take no data and are not found again as
                    // object copies.
                    newZoneContainer = zoneContainer.Clone() as ZoneContainerEntity;
                    foreach (RichTextEntity rtEntity in newZoneContainer.LabelEntities.OfType<RichTextEntity>())
                    {
                        // The text is widened to the source zone's rotated width so the blank
                        // lines fill the zone.
                        rtEntity.Width = zoneContainer.RotatedBoundsInInches().Width;
                        rtEntity.Value.Text = string.Empty;
                        rtEntity.DataSchemeId = Guid.Empty;
                        rtEntity.RemoveObjectCopiedPropertiesFromEntity();
                    }
                    // The clone is added both to the region and to the label content, so both
                    // lists hold it.
                    region.LabelEntities.Add(newZoneContainer);
                    content.LabelEntities.Add(newZoneContainer);
                }
            }

            if (affectedNumbers.Any())
            {
                AddObjectCopiesToNewlyCreatedLabels(region, affectedNumbers);
                UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, fromLabelIndex, toLabelIndex, region.OwnerDesign.IsLineMode());
            }
        }

        public static void AddCopiedEntitiesToInsertedLabel(Region region, int copyToLabelNumber)
        {
            IList<Tuple<IList<EntityBase>, Guid, string, int?>> entityList = region.GetObjectCopyToAllAndXForRegion();
            if (entityList.Count > 0)
            {
                var result = entityList.Where(x => x.Item3 == ObjectCopyLayoutType.AllLabels.ToString());
                foreach (Tuple<IList<EntityBase>, Guid, string, int?> tuple in result)
                {
                    // Only all-label copies are placed on the inserted label; every-X copies are
                    // not added here.
                    EntityBase lbe = tuple.Item1.FirstOrDefault().Clone();
                    ZoneContainerEntity parentZone = lbe.Parent as ZoneContainerEntity;
                    // Copies that belong to another region are skipped.
                    if (parentZone != null && lbe.ParentRegion == region)
                    {
                        // The third argument false is passed to the zone lookup as it stands; when
                        // no zone is found, the copy is still added and only the wire mark restart
                        // is skipped.
                        lbe.Parent = lbe.ParentRegion.GetZoneContainer(parentZone.ZoneId, copyToLabelNumber, false);
                        region.AddLabelEntity(lbe, copyToLabelNumber, parentZone.ZoneId);
                        if (lbe.Parent != null && ((ZoneContainerEntity)lbe.Parent).IsWiremarked)
                        {
                            ((ZoneContainerEntity)lbe.Parent).StartWireMark();
                        }
                    }
                    else if (lbe.ParentRegion == region)
                    {
                        region.AddLabelEntity(lbe, copyToLabelNumber);
                    }
                } // end foreach for AllLabels
            }

        }

        /// <summary>
        /// Adds any objects with copy properties to any labels that have been newly created.
        /// This also asserts wiremarks to label objects that are copies of Zone Objects.
        /// Acrosszones objects that are wiremarked, but not copied will have to have their
        /// wiremarks started individually.
        /// </summary>
        private static void AddObjectCopiesToNewlyCreatedLabels(Region region, IList<int> newlyCreatedLabelsList)
        {
            // An empty list leaves the region unchanged.
            if (newlyCreatedLabelsList.Count == 0) return;

            IList<Tuple<IList<EntityBase>, Guid, string, int?>> entityList = region.GetObjectCopyToAllAndXForRegion();
            if (entityList.Count > 0)
            {
                // Distinct is needed because every region adds the same label numbers to the
                // shared list, so without it each copy would be added once per region.
                foreach(int labelNumber in newlyCreatedLabelsList.Distinct().ToList())
                {
                    var result = entityList.Where(x => x.Item3 == ObjectCopyLayoutType.AllLabelsEveryX.ToString());
                    foreach (Tuple<IList<EntityBase>, Guid, string, int?> tuple in result)
                    {
                        // The first collected entity is both the clone source and the reference
                        // label for the step.
                        EntityBase el = tuple.Item1.FirstOrDefault();
                        EntityBase lbe = el.Clone();
                        ZoneContainerEntity parentZone = lbe.Parent as ZoneContainerEntity;
                        int startingLabelNumber = el.Contents.First().LabelNumber;
                        // The clone's label number comes from the first collected entity, so label
                        // numbers congruent to it modulo the step get the copy. Example: step 3
                        // with the source on label 2 puts copies on labels 5, 8, 11. A null step
                        // skips the copy; a zero step throws here.
                        if (tuple.Item4.HasValue && labelNumber % tuple.Item4.Value == startingLabelNumber % tuple.Item4.Value)
                        {
                            if (parentZone != null && lbe.ParentRegion == region)
                            {
                                ZoneContainerEntity newParentZone = lbe.ParentRegion.GetZoneContainer(parentZone.ZoneId, labelNumber, false);
                                lbe.Parent = newParentZone;
                                // Adds the copy only when the new zone exists and, for rich text,
                                // holds enough entities to reach the copy's line number. The wire
                                // mark below is still restarted when the zone exists, even when the
                                // copy is skipped.
                                if (newParentZone != null && (!(lbe is RichTextEntity) || (newParentZone.LabelEntities.Count - 1) >= ((RichTextEntity)lbe).LineNumber)) // if the zone does not have any entities (due to line mode), skip adding the entity!
                                {
                                    region.AddLabelEntity(lbe, labelNumber, parentZone.ZoneId);
                                }
                                if (newParentZone != null && newParentZone.IsWiremarked)
                                {
                                    newParentZone.StartWireMark();
                                }
                            }
                            else if (lbe.ParentRegion == region)
                            {
                                region.AddLabelEntity(lbe, labelNumber);
                            }
                            // Needs to remove step number or these won't copy correctly after the first instance!
                            if (tuple.Item1.Count >= 2)
                            {
                                EntityWithDynamicProperties newEntity = el as EntityWithDynamicProperties;
                                newEntity.RemoveStringProperty("ObjectCopyStepNumber");
                            }
                        }
                    }

                    #region Insert AllLabels Copies
                    result = entityList.Where(x => x.Item3 == ObjectCopyLayoutType.AllLabels.ToString());
                    foreach (Tuple<IList<EntityBase>, Guid, string, int?> tuple in result)
                    {
                        EntityBase lbe = tuple.Item1.FirstOrDefault().Clone();
                        ZoneContainerEntity parentZone = lbe.Parent as ZoneContainerEntity;
                        if (parentZone != null && lbe.ParentRegion == region)
                        {
                            lbe.Parent = lbe.ParentRegion.GetZoneContainer(parentZone.ZoneId, labelNumber, false);
                            region.AddLabelEntity(lbe, labelNumber, parentZone.ZoneId);
                            // Like the inserted label path, the wire mark restart is skipped when
                            // the new label has no matching zone container.
                            if (lbe.Parent != null && ((ZoneContainerEntity)lbe.Parent).IsWiremarked)
                            {
                                ((ZoneContainerEntity)lbe.Parent).StartWireMark();
                            }
                        }
                        else if (lbe.ParentRegion == region)
                        {
                            region.AddLabelEntity(lbe, labelNumber);
                        }
                    } // end foreach for AllLabels
                    #endregion

                }// end foreach for labels
            }

        }

    }
}

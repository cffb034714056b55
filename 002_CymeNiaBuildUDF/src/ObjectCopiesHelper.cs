/*
 * Creates, finds, deletes and rebuilds copies of a label entity that are placed on other label
 * numbers of a design. Each copy set is linked by a shared Guid stored in the entity's
 * "ObjectCopiedSetIdKey" property, alongside "ObjectCopyLayoutType". The public entry points check
 * design.IsLineMode() and take one of two paths: line mode writes RichTextEntity lines into
 * matching ZoneContainerEntity rows, while graphic mode adds free entities, plus a barcode's
 * human-readable text, to each label. Every change is recorded as a DeletedEntity in one
 * CreatedAndDeletedEntityModel per call. Copies are located by GetRelatedEntities, which matches
 * on the set Guid, so it must run before those properties are stripped from the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.BuildUDF;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Extensions;

#nullable enable
namespace CymeNia.BuildUDF
{
    /// <summary>
    /// Has no fields, so every method works only on the Design and entities passed in, and set
    /// membership lives entirely in the entities' string properties.
    /// </summary>
    public static class ObjectCopiesHelper
    {
        #region Remove Object Copies
        /// <summary>
        /// Gets the entities that are copies of that sourceEntity.
        /// </summary>
        /// <returns>copies of entities</returns>
        public static IEnumerable<EntityBase> GetRelatedEntities(this Design design, EntityBase sourceEntity)
        {
            List<EntityBase> copiedEntities = new List<EntityBase>();

            Guid objectCopiedId = Guid.Empty;
            Guid tempObjectCopiedId = Guid.Empty;

            if (sourceEntity == null)
            {
                throw new ArgumentException("sourceEntity cannot be null");
            }

            // Without a set id the source has no copies, so an empty list is returned without
            // scanning.
            if (!sourceEntity.GetObjectCopiedId(out objectCopiedId))
            {
                return copiedEntities;
            }

            // Scans every region and every non-container entity, so a copy is found on whatever
            // label it sits. The ID test drops the source itself, which carries the same set id.
            foreach (Region region in design.Regions)
            {
                foreach (EntityBase le in region.LabelEntities.GetNonContainerEntities())
                {
                    if (le.GetObjectCopiedId(out tempObjectCopiedId))
                    {
                        if (tempObjectCopiedId == objectCopiedId &&
                             le.ID != sourceEntity.ID)
                        {
                            copiedEntities.Add(le);
                        }
                    }
                }
            }

            return copiedEntities;
        }
        /// <summary>
        /// Gets the entities that are copies of this sourceEntity.
        /// </summary>
        /// <returns>copies of entities</returns>
        public static IEnumerable<EntityBase> GetRelatedEntities(this EntityBase sourceEntity)
        {
            // The design is reached through the entity's region. An entity whose region has no
            // owner design cannot be searched and throws.
            Design? ownerDesign = sourceEntity.ParentRegion.OwnerDesign;
            if (ownerDesign == null)
            {
                throw new ArgumentNullException("Design Is null");
            }
            return GetRelatedEntities(ownerDesign, sourceEntity);
        }
        #endregion Remove Object Copies
        #region UDF Object Copy
        /// <summary>
        /// The result holds every entity this copy created (and, in line mode, the rows it
        /// overwrote) for the caller to use.
        /// </summary>
        public static CreatedAndDeletedEntityModel CopyObject(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber)
        {
            CreatedAndDeletedEntityModel createdAndDeletedEntities = new CreatedAndDeletedEntityModel();

            bool isLineMode = design.IsLineMode();

            if (isLineMode)
            {
                CopyObjectLineMode(design, sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
            }
            else
            {
                CopyObjectGraphicMode(design, sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
            }

            return createdAndDeletedEntities;
        }

        /// <summary>
        /// All sources share one result model, so the caller gets a single batch covering every
        /// removed copy.
        /// </summary>
        public static CreatedAndDeletedEntityModel DeleteRelatedCopiedEntities(this Design design, IEnumerable<EntityBase> sourceEntities)
        {
            var createdDeletedEntities = new CreatedAndDeletedEntityModel();

            foreach (var entity in sourceEntities)
            {
                // Delete Copies of the original
                design.DeleteRelatedCopiedEntities(entity, createdDeletedEntities);
            }

            return createdDeletedEntities;
        }
        public static void DeleteRelatedCopiedEntities(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
        {
            // Entities not in a copy set have nothing to delete and leave the model untouched.
            if (!(sourceEntity.IsEntityObjectCopied()))
            {
                return;
            }

            bool isLineMode = design.IsLineMode();

            if (isLineMode)
            {
               
                DeleteCopiesOfObjectLineMode(design, sourceEntity, createdDeletedEntities);
            }
            else
            {
                DeleteObjectGraphicMode(design, sourceEntity, createdDeletedEntities);
            }
        }

        /// <summary>
        /// objectCopyStepNumber is widened to int? here. deleteOriginalSet is a caller callback
        /// that the mode-specific update invokes once, between cloning the sources and re-adding
        /// them.
        /// </summary>
        public static CreatedAndDeletedEntityModel UpdateCopiedObject(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int objectCopyStepNumber, Action<bool, bool> deleteOriginalSet)
        {
            var createdDeletedEntities = new CreatedAndDeletedEntityModel();

            bool isLineMode = design.IsLineMode();

            if (isLineMode)
            {
                UpdateObjectCopiedEntityLineMode(design, sourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, deleteOriginalSet, createdDeletedEntities);

            }
            else
            {
                UpdateObjectCopiedEntityGraphicMode(design, sourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, deleteOriginalSet, createdDeletedEntities);
            }

            return createdDeletedEntities;
        }
        /// <summary>
        /// Only validates: throws ArgumentException when design, sourceEntity or TargetLabelNumbers
        /// is null or the list is empty, and otherwise returns without changing anything.
        /// </summary>
        public static void UpdateObjectCopyLayoutType(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType)
        {
            if (!(design != null &&
                sourceEntity != null &&
                TargetLabelNumbers != null &&
                TargetLabelNumbers.Any()))
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns label indexes spaced stepNumber apart on both sides of startLabel, excluding
        /// startLabel itself, within 0 to totalNumberOfLabels - 1. For example, start 5, step 2,
        /// total 10 yields 3, 1, 7, 9, with the lower half in descending order.
        /// </summary>
        public static IList<int> GetAffectedLabelNumbersForEveryX(int startLabel, int stepNumber, int totalNumberOfLabels)
        {
            List<int> labelNumbers = new List<int>();

            // A zero or negative step would never leave the loops below, so it yields an empty
            // list instead.
            if (stepNumber <= 0)
            {
                return labelNumbers;
            }

            for (int i = startLabel - stepNumber; i >= 0; i -= stepNumber)
            {
                labelNumbers.Add(i);
            }

            for (int i = startLabel + stepNumber; i < totalNumberOfLabels; i += stepNumber)
            {
                labelNumbers.Add(i);
            }

            return labelNumbers;
        }
        #endregion UDF Object Copy
        #region UDF Object Copy Graphic Mode
        /// <summary> 
        /// Process We are copying does the Graphic element has the original objectCopyGuidSetId all set, if not then create it for the first copy.
        /// If the element does exist then do not create it.
        /// Create the TextEntity on each target labels and create DeletedEntity undoable commands.
        /// 
        /// Notes:
        /// When we are creating the RichTextEntity now its a sub element of its parent.
        /// parent can be a container element(a.k.a ZoneContainer) or BarcodeEntity
        /// We must also make sure it has all of the correct sub RichTextEntity elements(HumanReadableEntities)  and BarcodeEntities also have the same properties
        /// for the RichTextEntities based off the original.
        /// </summary> 
        private static void CopyObjectGraphicMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> targetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
        {

            // Each source is copied independently into the same result model.
            foreach (var entity in sourceEntities)
            {
                CopyObjectGraphicMode(design, entity, targetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
            }
        }
        /// <summary>
        /// This single-entity version does the work. The graphic-mode update also calls it with
        /// freshly cloned sources.
        /// </summary>
        private static void CopyObjectGraphicMode(this Design design, EntityBase sourceEntity, IList<int> targetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
        {
            Guid originalEntityObjectCopyId;

            // Null arguments return silently here rather than throwing, unlike the line-mode path.
            if (design == null || sourceEntity == null || targetLabelNumbers == null)
                return;

            // This runs before the type check below, so label contents are created for AutoNumber
            // even when the source cannot be tagged.
            if (layoutType == ObjectCopyLayoutType.AutoNumber)
            {
                // Create LabelContent Guid
                UdfLabelContentHelper.CreateLabelContentsForData(design, targetLabelNumbers, objectCopyStepNumber);
            }

            var sourceEntitySetProperty = sourceEntity as EntityWithDynamicProperties;
            if (sourceEntitySetProperty == null)
            {
                return;
            }

            // With no target labels the step number is only stored on the source. A null step
            // becomes an empty string via ToString.
            if (targetLabelNumbers.Count == 0 &&
                layoutType == ObjectCopyLayoutType.DataSchemeLayout)
            {
                sourceEntitySetProperty.SetProperty("ObjectCopyStepNumber", objectCopyStepNumber.ToString());                         // Allows lazy save. 
            }

            Boolean entityHasSubEntities = sourceEntity.HasHumanReadableEntities(); // Example Barcode with human readable.
            // One new Guid per call is shared by all of the source's human-readable entities, so
            // they form their own set, separate from the source's set id.
            Guid flatSubEntitySetId = Guid.NewGuid();
            IEnumerable<RichTextEntity> humanReadableEntities = new List<RichTextEntity>();

            if (entityHasSubEntities)
            {
                humanReadableEntities = sourceEntity.GetAllHumanReadableEntities();

                foreach (var heEntity in humanReadableEntities)
                {
                    heEntity.SetProperty("ObjectCopiedSetIdKey", flatSubEntitySetId.ToString());                                // Allows us to secondary/sub flat entities to this copy set.
                    heEntity.SetProperty("ObjectCopyLayoutType", layoutType.ToString());                                        // Default and Original objects, Text = original elements
                }
            }

            // An already-copied source keeps its existing set id, so copying it again adds to the
            // same set instead of starting a new one.
            if (!sourceEntity.IsEntityObjectCopied())
            {
                sourceEntitySetProperty.SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());                           // Allows lazy save.
                sourceEntitySetProperty.SetProperty("ObjectCopyLayoutType", layoutType.ToString());                                // Default and Original objects, Text = original elements
            }

            sourceEntity.GetObjectCopiedId(out originalEntityObjectCopyId);
            Region ownerRegion = sourceEntity.ParentRegion;

            foreach (int labelNumber in targetLabelNumbers)
            {
                // Skips a label that already holds a member of this set, so repeating a copy to
                // the same labels creates no duplicates. Human-readable entities carry the other
                // Guid and do not trigger the skip.
                if (ownerRegion.LabelContents[labelNumber].LabelEntities.Any(e =>
                {
                    Guid objectCopiedId;
                    return e.GetObjectCopiedId(out objectCopiedId) && objectCopiedId == originalEntityObjectCopyId;
                }))
                {
                    //already has element there
                    continue;
                }

                // The clone carries the set properties written above, which is what makes it a
                // member of the set.
                EntityWithDynamicProperties copiedEntity = (EntityWithDynamicProperties)sourceEntity.Clone();  // Creates the copied  entity.
                ownerRegion.AddLabelEntity(copiedEntity, labelNumber);
                createdAndDeletedEntities.CreatedEntities.Add(new DeletedEntity(copiedEntity, ownerRegion, labelNumber));

                // A cloned barcode would still list the source's human-readable IDs. The list is
                // therefore emptied and refilled with the IDs of fresh clones placed on the same
                // label.
                if (entityHasSubEntities && copiedEntity is BarcodeEntity)
                {
                    BarcodeEntity copiedBarcodeEntity = copiedEntity as BarcodeEntity;
                    copiedBarcodeEntity.HumanReadableEntities.Clear();                                                          // Clear any previous human readable guids.

                    foreach (var heEntity in humanReadableEntities)
                    {
                        RichTextEntity clonedHuman = (RichTextEntity)heEntity.Clone();
                        ownerRegion.AddLabelEntity(clonedHuman, labelNumber);
                        createdAndDeletedEntities.CreatedEntities.Add(new DeletedEntity(clonedHuman, ownerRegion, labelNumber));
                        if (copiedBarcodeEntity != null)
                        {
                            copiedBarcodeEntity.HumanReadableEntities.Add(clonedHuman.ID);         // Updated Keep reference to set.
                        }
                    }

                }
            }
        }




        #endregion UDF Object Copy Graphic Mode
        #region UDF Object Copy Line Mode
        private static void CopyObjectLineMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
        {
            foreach (var entity in sourceEntities)
            {
                // Each source is copied into the same result. A source that is not zone text
                // throws and ends the loop.
                CopyObjectLineMode(design, entity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
            }
        }

        /// <summary>
        /// This single-entity line-mode copy works label by label. On each target label it finds
        /// the zone with the source's ZoneId and puts the clone into the row with the same
        /// LineNumber.
        /// </summary>
        private static void CopyObjectLineMode(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
        {
            // Line mode only handles text that sits in a zone container; anything else throws
            // ArgumentNullException.
            RichTextEntity? richTextEntityOriginal = sourceEntity as RichTextEntity;
            ZoneContainerEntity? zoneWithTextEntity = richTextEntityOriginal?.Parent as ZoneContainerEntity;
            if (richTextEntityOriginal == null || zoneWithTextEntity == null)
            {
                throw new ArgumentNullException();
            }

            // The step number is stored on the source when at most one label is targeted with
            // DataSchemeLayout.
            if (TargetLabelNumbers.Count <= 1 &&
                layoutType == ObjectCopyLayoutType.DataSchemeLayout)
            {
                richTextEntityOriginal.SetProperty("ObjectCopyStepNumber", objectCopyStepNumber.ToString());
            }

            // Unlike graphic mode, a new set id is always assigned here, replacing any earlier
            // one, and before the AutoNumber step. The clones made below inherit it.
            richTextEntityOriginal.SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
            richTextEntityOriginal.SetProperty("ObjectCopyLayoutType", layoutType.ToString()); 

            if (layoutType == ObjectCopyLayoutType.AutoNumber)
            {
                // Create LabelContent Guid
                UdfLabelContentHelper.CreateLabelContentsForData(design, TargetLabelNumbers, objectCopyStepNumber);
            }

            // create new TextEntity for text on every label selected
            foreach (var labelNumber in TargetLabelNumbers)
            {
                RichTextEntity? clonedRichTextEntity = richTextEntityOriginal.Clone() as RichTextEntity;          // h)Clone the original as the newly copied item.
                // The clone's ParentRegion is used to reach the destination label, and the zone is
                // then matched by ZoneId, so the text lands in the same zone on each label.
                LabelContent? labelContent = clonedRichTextEntity.ParentRegion.LabelContents.Find(labelNumber);     // Get our destination label

                // Lines: Existing entities in zones could be deleted at any time. To avoid Null Refernce Exceptions "the following " select.single" and code is required.

                // To Find the same LineNumber on the label.
                // Note: if the source and destination zone types are not a like there will be a mismatch.
                // example text goes into a wireless when text was on a wiremark or vice versa. Will be little to no concerns there
                // for this feature. As the row will just be added to the destination, that of less important right now. 

                ZoneContainerEntity destinationContainer = labelContent.LabelEntities.FindZoneContainer(zoneWithTextEntity.ZoneId);
             
                // SingleOrDefault returns null when no row has this LineNumber and throws if more
                // than one does.
                EntityBase entityFound = destinationContainer.LabelEntities.Where(e => ((e as RichTextEntity).LineNumber == clonedRichTextEntity.LineNumber)).SingleOrDefault();

                if (entityFound == null)
                {
                    // add entities to the zone by using the existing lines. Wireless and Wiremark should contain the same amount of rows. So source.count == destination.count 
                    clonedRichTextEntity.Parent = destinationContainer;                                                                   // Setup New entities parent.
                    int additionalLinesToAdd = clonedRichTextEntity.LineNumber - ((int)destinationContainer.LabelEntities.Count() - 1);   // Lines are a zero-based system for fast arrey indexing in code.
                    if (additionalLinesToAdd < 0)
                    {
                        additionalLinesToAdd = 0;
                    }


                    // Adds lines to row if empty rows do not exist. If no rows exist or empty slots. Stop adding reows and the process will be handled during arrange text in the zone.
                    for (int i = 0; i < additionalLinesToAdd; i++)  
                    {
                        // Stops as soon as the zone has no room, so the line may still be missing
                        // afterwards.
                        if (!destinationContainer.AddLineIfFits())
                        {
                            break;
                        }
                    }

                    // should exist row if not use old one SingleOrDefault is empty IFF no new rows and no existing rows
                    entityFound = destinationContainer.LabelEntities.Where(e => ((e as RichTextEntity).LineNumber == clonedRichTextEntity.LineNumber)).SingleOrDefault();

                }

                clonedRichTextEntity.Parent = destinationContainer;                                                                         // Change Parent from LabelContents[x] to ZoneContainer
                // If the row was never found, IndexOf gives -1 and the clone is neither placed nor
                // recorded for that label.
                int hostLinenumber = destinationContainer.LabelEntities.IndexOf(entityFound);
                // The second test skips a slot that already holds this very clone.
                if (hostLinenumber != -1 && destinationContainer.LabelEntities[hostLinenumber] != clonedRichTextEntity)
                {
#nullable enable
                    // This value is captured before LineNumberOfLastOriginalText is raised below,
                    // so both records keep the zone's earlier state.
                    int? wireMarkHostLastLinenumber = null;
                    if (destinationContainer.IsWiremarked)
                    {
                        wireMarkHostLastLinenumber = destinationContainer.LineNumberOfLastOriginalText;
                        createdAndDeletedEntities.WasWireMarked = true;
                    }

                    // The replaced row and the new clone are recorded as a pair, both carrying the
                    // zone id, so both sides of the swap are known.
                    DeletedEntity deletedEntry = new DeletedEntity(destinationContainer.LabelEntities[hostLinenumber], destinationContainer.ParentRegion, labelContent.LabelNumber, destinationContainer.ZoneId, wireMarkHostLastLinenumber);
                    DeletedEntity createdEntry = new DeletedEntity(clonedRichTextEntity, destinationContainer.ParentRegion, labelContent.LabelNumber, destinationContainer.ZoneId, wireMarkHostLastLinenumber);

                    createdAndDeletedEntities.DeletedEntities.Add(deletedEntry);
                    createdAndDeletedEntities.CreatedEntities.Add(createdEntry);

                    destinationContainer.LabelEntities[hostLinenumber] = clonedRichTextEntity;

                    // Keeps LineNumberOfLastOriginalText at the highest row written. For example,
                    // writing row 4 into a zone whose last was 2 raises it to 4.
                    if (destinationContainer.LineNumberOfLastOriginalText < hostLinenumber)
                    {
                        destinationContainer.LineNumberOfLastOriginalText = hostLinenumber;
                    }

                    // The zone is laid out again after each replacement: through wiremarking when
                    // it is wiremarked, and through text arrangement otherwise.
                    if (destinationContainer.IsWiremarked)
                    {
                        destinationContainer.StartWireMark();
                    }
                    else
                    {
                        destinationContainer.ArrangeTextItems();
                    }

                }
            }


        }
#nullable disable

        #endregion UDF Object Copy Line Mode
        #region UPDATE UDF OBJECT COPIES
        private static void DeleteObjectGraphicMode(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
        {
            // Copies are gathered before the source's set properties are removed at the end, since
            // the search relies on them.
            List<EntityBase> copiedEntities = GetRelatedEntities(design, sourceEntity).ToList();

            foreach (var relatedCopiedEntity in copiedEntities)
            {
                // Only the copy's own region matches, so each copy is handled against the region
                // it belongs to.
                foreach (var region in design.Regions.Where(r => r == relatedCopiedEntity.ParentRegion))
                {
                    // The copy's human-readable entities are removed first, each recorded with the
                    // label number of its first content.
                    if (relatedCopiedEntity.HasHumanReadableEntities()) // remove human readable items
                    {
                        IEnumerable<RichTextEntity> relatedEntities = relatedCopiedEntity.GetAllHumanReadableEntities();

                        foreach (var humanReadableEntity in relatedEntities)
                        {
                            createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(humanReadableEntity, region, humanReadableEntity.Contents.First().LabelNumber)); // DeletedEntity for each removed label
                            humanReadableEntity.ParentRegion.RemoveLabelEntity(humanReadableEntity);
                        }
                    }

                    // The copy itself is recorded with its first content's label number and then
                    // removed.
                    createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(relatedCopiedEntity, region, relatedCopiedEntity.Contents.First().LabelNumber));
                    region.RemoveLabelEntity(relatedCopiedEntity);         // removes from all labelcontent collections
                }
            }

            // Stripping both properties from the source and its human-readable entities leaves
            // them without a set id, so they no longer match any copy.
            if (sourceEntity.HasHumanReadableEntities())
            {
                IEnumerable<RichTextEntity> humanReadable = sourceEntity.GetAllHumanReadableEntities();
                foreach (var hrEntity in humanReadable)
                {
                    hrEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                    hrEntity.RemoveStringProperty("ObjectCopyLayoutType");
                }
            }

            var entity = sourceEntity as EntityWithDynamicProperties;
            if (entity != null)
            {
                entity.RemoveStringProperty("ObjectCopiedSetIdKey");
                entity.RemoveStringProperty("ObjectCopyLayoutType");
            }
        }
        private static void DeleteCopiesOfObjectLineMode(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
        {
            // As in graphic mode, copies are found before the source loses its set id below.
            List<EntityBase> copiedEntities = GetRelatedEntities(design, sourceEntity).ToList();

            foreach (var entityToRemove in copiedEntities.OfType<RichTextEntity>())
            {
                // Each copy is replaced by a blank clone in the same row rather than removed, so
                // the zone keeps its row count. The blank clone loses the set properties, its data
                // scheme binding and its text.
                RichTextEntity? oldRichTextEntry = entityToRemove.Clone() as RichTextEntity;
                int labelNumber = entityToRemove.Contents.First().LabelNumber;


                oldRichTextEntry.RemoveStringProperty("ObjectCopiedSetIdKey");
                oldRichTextEntry.RemoveStringProperty("ObjectCopyLayoutType");
                oldRichTextEntry.DataSchemeId = Guid.Empty;
                oldRichTextEntry.Value.Text = string.Empty;

                ZoneContainerEntity zoneContainer = entityToRemove.ParentZoneContainer;
                // The row index is taken to be the copy's LineNumber.
                zoneContainer.LabelEntities[entityToRemove.LineNumber] = oldRichTextEntry;


                // The blank row is recorded as created and the copy as deleted, both with the zone
                // id.
                createdDeletedEntities.CreatedEntities.Add(new DeletedEntity(oldRichTextEntry, oldRichTextEntry.ParentRegion, labelNumber, zoneContainer.ZoneId));
                createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(entityToRemove, entityToRemove.ParentRegion, labelNumber, entityToRemove.ParentZoneContainer.ZoneId));

                if (zoneContainer != null && zoneContainer.IsWiremarked)
                {
                    createdDeletedEntities.WasWireMarked = true;
                    zoneContainer.StartWireMark();
                }
            }

            // The source's properties are cleared last, after the copies have been found by them.
            var entity = sourceEntity as EntityWithDynamicProperties;
            if (entity != null)
            {
                entity.RemoveStringProperty("ObjectCopiedSetIdKey");
                entity.RemoveStringProperty("ObjectCopyLayoutType");
            }
        }
        private static void UpdateObjectCopiedEntityGraphicMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, Action<bool, bool> deleteOriginalSet, CreatedAndDeletedEntityModel createdDeletedEntitiesTuple)
        {
            // Each source is cloned without its set properties and placed back on its own label,
            // then copied out again as a fresh set. Parallel lists hold each clone's label number
            // and data scheme (or null) by index.
            bool isBarCodeWithHumanReadable = false;
            List<EntityBase> sourceEntitiesTypeCasted = new List<EntityBase>();
            List<EntityBase> humanReadableLookAndFeelItems = new List<EntityBase>();
            List<int> labelNumbers = new List<int>();
            List<UdfDataScheme> dataSchemes = new List<UdfDataScheme>();

            EntityBase clonedEntity = null;
            BarcodeEntity jsonBarcode = null;

            // Potential issue: What if strict ordering of sourceEntities && humanReadableEntities required?
            foreach (var entity in sourceEntities)
            {
                // deep clone
                clonedEntity = entity.Clone();
                jsonBarcode = entity as BarcodeEntity;
                (clonedEntity as EntityWithDynamicProperties).RemoveStringProperty("ObjectCopiedSetIdKey");
                (clonedEntity as EntityWithDynamicProperties).RemoveStringProperty("ObjectCopyLayoutType");

                sourceEntitiesTypeCasted.Add(clonedEntity);

                // The data scheme is fetched before the callback runs, so it can be added back to
                // the design afterwards.
                IDataBoundEntity? dataBoundEntity = clonedEntity as IDataBoundEntity;
                if (dataBoundEntity != null && dataBoundEntity.IsDataBound)
                {
                    dataSchemes.Add(design.GetDataScheme(dataBoundEntity.DataSchemeId));
                }
                else
                {
                    dataSchemes.Add(null);
                }

                // Human-readable entities are collected from the source barcode, not from its
                // clone.
                if (jsonBarcode != null && jsonBarcode.HumanReadableEntities.Any())
                {
                    isBarCodeWithHumanReadable = true;
                    humanReadableLookAndFeelItems.AddRange(jsonBarcode.GetAllHumanReadableEntities());
                }

                // The clone is later placed again on the label of the source's first content.
                labelNumbers.Add(entity.Contents.First().LabelNumber);
            }

            // false = dont create a new set. false =  Only remove entities existing on this label, Remove entire set if deleteFullSet == true
            // If we want to add extra entities to other labels mark as true,
            if (isBarCodeWithHumanReadable)
            {
                // The second flag is true only when some source was a barcode with human-readable
                // entities.
                deleteOriginalSet(false, true);
            }
            else
            {
                deleteOriginalSet(false, false);
            }


            int iter = 0;
            // Union drops duplicates. iter advances only while labels remain, so extra
            // human-readable items reuse the last source's label and data scheme. For example, one
            // barcode with two human-readable entities gives three items, all placed on
            // labelNumbers[0].
            foreach (var entity in sourceEntitiesTypeCasted.Union(humanReadableLookAndFeelItems))
            {
                IDataBoundEntity? dataBoundEntity = entity as IDataBoundEntity;
                UdfDataScheme dataScheme = dataSchemes[iter];
                if (dataBoundEntity != null && dataBoundEntity.IsDataBound && dataScheme != null)
                {
                    // Restores a scheme that was captured before deleteOriginalSet ran.
                    design.AddDataScheme(dataScheme);
                }

                entity.ParentRegion.AddLabelEntity(entity, labelNumbers[iter]);
                createdDeletedEntitiesTuple.CreatedEntities.Add(new DeletedEntity(entity, entity.ParentRegion, labelNumbers[iter])); // add command for each newly created entity
                if (iter < labelNumbers.Count - 1)
                {
                    ++iter;
                }
            }

            // The clones carry no set id, so CopyObjectGraphicMode gives them a new one and places
            // copies on the target labels.
            CopyObjectGraphicMode(design, sourceEntitiesTypeCasted, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntitiesTuple);

        }

        private static void UpdateObjectCopiedEntityLineMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, Action<bool, bool> deleteOriginalSet, CreatedAndDeletedEntityModel createdDeletedEntitiesTuple)
        {
            List<EntityBase> entitiesTypeCasted = new List<EntityBase>();
            List<int> labelNumbers = new List<int>();
            List<Guid> containerLabelEntityIds = new List<Guid>();
            List<UdfDataScheme> dataSchemes = new List<UdfDataScheme>();


            // Potential issue: What if strict ordering of sourceEntities && humanReadableEntities required?
            foreach (var entity in sourceEntities)
            {
                // Wiremark-generated text is skipped, so it is neither cloned nor re-added.
                if (entity is RichTextEntity && ((RichTextEntity)entity).IsWiremarkGenerated())
                {
                    continue;
                }

                // Deep clone
                EntityBase clonedEntity = entity.Clone();

                IDataBoundEntity? dataBoundEntity = clonedEntity as IDataBoundEntity;
                if (dataBoundEntity != null && dataBoundEntity.IsDataBound)
                {
                    dataSchemes.Add(design.GetDataScheme(dataBoundEntity.DataSchemeId));
                }
                else
                {
                    dataSchemes.Add(null);
                }

                (clonedEntity as EntityWithDynamicProperties).ClearAllPropertyCollections(); // Clear any un-needed properties if from another design.
                // ClearAllPropertyCollections above removes the set properties, among others, so
                // the clone starts outside any set.
                entitiesTypeCasted.Add(clonedEntity);
                labelNumbers.Add(entity.Contents.First().LabelNumber);
                // The cast requires each source to sit in a zone container. Its ZoneId is kept so
                // the clone returns to the same zone.
                containerLabelEntityIds.Add(((ZoneContainerEntity)entity.Parent).ZoneId);
            }

            // false = dont create a new set. true =  number of entities that can exist per label may along with entity below can change, so remove entire set.
            // Remove the enitre set of graphic elements(RichtTextEntities only) if more than 1 existed
            deleteOriginalSet(false, false);

            // iter indexes three parallel lists that each hold one entry per clone, so it advances
            // on every pass.
            int iter = 0;
            foreach (var entity in entitiesTypeCasted)
            {
                IDataBoundEntity? dataBoundEntity = entity as IDataBoundEntity;
                UdfDataScheme dataScheme = dataSchemes[iter];
                if (dataBoundEntity != null && dataBoundEntity.IsDataBound && dataScheme != null)
                {
                    design.AddDataScheme(dataScheme);
                }

                entity.ParentRegion.AddLabelEntity(entity, labelNumbers[iter], containerLabelEntityIds[iter]);
                createdDeletedEntitiesTuple.CreatedEntities.Add(new DeletedEntity(entity, entity.ParentRegion, labelNumbers[iter], containerLabelEntityIds[iter])); // add command for each newly created entity


                LabelContent labelContent = entity.ParentRegion.LabelContents.Find(labelNumbers[iter]);     // Get our destination label
                ZoneContainerEntity destinationContainer = labelContent.LabelEntities.FindZoneContainer(containerLabelEntityIds[iter]);
                // Parent must be the zone container here, because CopyObjectLineMode below
                // requires each source's Parent to be a ZoneContainerEntity.
                entity.Parent = destinationContainer;

                ZoneContainerEntity zce = entity.Parent as ZoneContainerEntity;

                // The zone is laid out again after each clone is placed, by wiremarking or by
                // arranging text.
                if (zce != null && zce.IsWiremarked)
                {
                    zce.StartWireMark();
                }
                else
                {
                    zce.ArrangeTextItems();
                }

                ++iter;
            }

            // CopyObjectLineMode assigns the clones a new set id and writes them into the matching
            // rows of the target labels.
            CopyObjectLineMode(design, entitiesTypeCasted, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntitiesTuple);

        }
        #endregion UPDATE UDF OBJECT COPIES
    }
}

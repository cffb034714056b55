/*
 * Copies template content into design labels, and clones or creates label entities for regions.
 * AddTemplateItemsToNewLabels maps each target label number onto a template label by modulo and
 * picks, per region, which template zones or entities are still missing. It passes them to
 * CreateNewZonesAndEntitiesFromTemplate, which clones them into the label and then relinks
 * mirrored text and barcode human-readable references among the clones. Each clone is wrapped in a
 * DeletedEntity recording its region, label and zone. Other helpers clone entities for the
 * clipboard or another label, load image entities, and place locked background images on template
 * regions.
 */
namespace CymeNia.UDF
{
    using CymeNia.Common;
    using CymeNia.Common.Framework;
    using CymeNia.Logging;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;

    public static class UdfObjectHelper
    {
        /// <summary>
        /// Extension entry point; passes a fresh empty list as modifiedLabels and otherwise behaves
        /// as the overload below.
        /// </summary>
        public static IList<object> AddTemplateItemsToNewLabels(this Design design, int startLabelNumber, int endLabelNumber, bool lineMode)
        {
            return AddTemplateItemsToNewLabels(design, startLabelNumber, endLabelNumber, lineMode, new List<int>());
        }

        /// <summary>
        /// Returns the DeletedEntity records of every clone added across the inclusive range
        /// startLabelNumber to endLabelNumber; an empty list means nothing was added or the design
        /// lacks regions or template regions.
        /// </summary>
        public static IList<object> AddTemplateItemsToNewLabels(Design design, int startLabelNumber, int endLabelNumber, bool lineMode, List<int> modifiedLabels)
        {
            List<object> listCreatedTemplateItems = new List<object>();

            if (design.TemplateRegions == null || design.Regions == null)
                return listCreatedTemplateItems;

            int totalTemplateLabelsCollectionCount = design.TemplateRegions.Count();
            // Design and template regions are paired by index, so only the first min(design,
            // template) regions are processed; extra regions on either side are ignored.
            int totalDesignLabelsCollectionCount = Math.Min(design.Regions.Count, totalTemplateLabelsCollectionCount);

            if (totalTemplateLabelsCollectionCount == 0 || totalDesignLabelsCollectionCount == 0)
                return listCreatedTemplateItems;

            // The template label count is the highest LastPrintableLabelNbr plus one; Max cannot
            // meet an empty sequence here because the template region count was checked above. A
            // result of zero (highest number -1) means there are no printable template labels.
            int totalLabelCount = design.TemplateRegions.Select(l => l.LabelContents.LastPrintableLabelNbr).Max() + 1;
            if (totalLabelCount == 0)
                return listCreatedTemplateItems;

            for (int destLabelNumber = startLabelNumber; destLabelNumber <= endLabelNumber; destLabelNumber++)
            {
                // Target labels cycle through the template labels: with the highest
                // LastPrintableLabelNbr equal to 2, totalLabelCount is 3 and label 7 takes
                // template label 7 % 3 = 1.
                int sourceLabelNumber = destLabelNumber % totalLabelCount;

                for (int regionIndex = 0; regionIndex < totalDesignLabelsCollectionCount; regionIndex++)
                {
                    Region designRegion = design.Regions[regionIndex];
                    // Checked before CreateLabelContent runs, so it records whether the label
                    // already existed; LabelCopies below is copied from the template only for
                    // labels that did not.
                    bool labelContentExists = designRegion.LabelContents.Any(lc => lc.LabelNumber == destLabelNumber);
                    LabelContent designLabelContent = designRegion.LabelContents.CreateLabelContent(destLabelNumber);

                    Region templateRegion = design.TemplateRegions[regionIndex];

                    var  tempLabelContent = templateRegion.LabelContents.Find(sourceLabelNumber);

                    // A region whose template has no content for the source label adds nothing to
                    // this target label.
                    if (tempLabelContent == null)
                    {
                        continue;
                    }
                    // Assign the override label length value to the design label content
                    if (designLabelContent != null)
                    {
                        // An override length already set on the design label is kept; only an
                        // unset one is filled from the template.
                        if (!designLabelContent.OverrideLabelLength.HasValue)
                            designLabelContent.OverrideLabelLength = tempLabelContent.OverrideLabelLength;

                        if (!labelContentExists)
                        {
                            designLabelContent.LabelCopies = tempLabelContent.LabelCopies;
                        }
                    }

                    IEnumerable<EntityBase> designLabelEntities = designLabelContent.LabelEntities.GetNonContainerEntities();
                    List<EntityBase> templateEntitiesToAdd = new List<EntityBase>();

                    // Here, only template zones should be added and entities should be added through corresponding zones.
                    if (tempLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Any())
                    {
                        // When the template label uses zones, an empty design label receives all
                        // template zones plus the template's first image, if any. A label that
                        // already has entities receives only that image, and only when it has no
                        // image of its own; otherwise the region is skipped.
                        bool hasDesignEntites = designLabelEntities.Any();
                        ImageEntity designImageEntity = tempLabelContent.LabelEntities.OfType<ImageEntity>().FirstOrDefault();
                        bool hasImageDesignEntity = designLabelEntities.OfType<ImageEntity>().Any();
                        if (!hasImageDesignEntity && designImageEntity != null)
                        {
                            templateEntitiesToAdd.Add(designImageEntity);
                        }

                        // Example: the design label has text but no image and the template has an
                        // image, so templateEntitiesToAdd holds just the image and the zones are
                        // not added.
                        if (hasDesignEntites && !templateEntitiesToAdd.Any()) continue;

                        else
                        if (!hasDesignEntites)
                        {
                            templateEntitiesToAdd.AddRange(tempLabelContent.LabelEntities.OfType<ZoneContainerEntity>());
                        }
                    }
                    else
                    {
                        /* if no skip count means regular labels i.e. created with regular method (CreateLabelFromRegion)
                         *  in that case design already have 1 label (Label No. 0) and
                         *  we are about to create another label so copy paste text items here from template label to our existing label
                         */

                        if (destLabelNumber > 0 && designRegion.LabelEntities.OfType<ZoneContainerEntity>().Any() && designRegion.LabelContents.Find(0) != null && (designRegion.LabelContents.Find(destLabelNumber) == null || !designRegion.LabelContents.Find(destLabelNumber).LabelEntities.OfType<ZoneContainerEntity>().Any()))
                        {
                            //line area label # 0
                            designRegion.LabelContents.Remove(designLabelContent);
                            // Rebuilds the destination label from label 0, so zones
                            // present on label 0 also reach the new label before template items
                            // are compared.
                            designRegion.LabelContents.InsertLabelFromLabel(designRegion, 0, destLabelNumber);
                        }

                        // Without template zones, entities are matched by TemplateObjectId, so a
                        // template entity already copied into this label is not copied again when
                        // the method runs twice over the same range.
                        foreach (EntityBase entity in tempLabelContent.LabelEntities)
                        {
                            if (!designLabelEntities.Any(x => x.TemplateObjectId == entity.ID))
                            {
                                templateEntitiesToAdd.Add(entity);
                            }
                        }
                    }

                    bool isEmpty = !templateEntitiesToAdd.Any();
                    if (isEmpty)
                    {
                        continue;
                    }

                    // Add template entities to design label content
                    List<DeletedEntity> listTemplateEntitiesAdded = CreateNewZonesAndEntitiesFromTemplate(designRegion, templateEntitiesToAdd, destLabelNumber);
                    // Records accumulate across all labels and regions; the same list feeds the
                    // lineMode cleanup and is returned to the caller.
                    listCreatedTemplateItems.AddRange(listTemplateEntitiesAdded);
                }
            }

            // Apply clean up for newly added line area templates
            if (lineMode)
            {
                // Runs once after every label is processed, so duplicate lines are compared among
                // all created items, grouped by region.
                DeleteDuplicateLines(listCreatedTemplateItems.OfType<DeletedEntity>().ToList());
            }

            return listCreatedTemplateItems;
        }

        /// <summary>
        /// Rewires each copied barcode's HumanReadableEntities from template IDs to the IDs of the
        /// matching copies, which are found through TemplateObjectId.
        /// </summary>
        public static void ConnectBarcodeWithHumanReadableEntities(List<EntityBase> listSourceTemplateItems, List<DeletedEntity> listDeletedTemplateItems)
        {
            var sourceBarcodes = listSourceTemplateItems.OfType<BarcodeEntity>();
            if (sourceBarcodes.Count() <= 0)
            {
                return;
            }

            foreach (var barcode in sourceBarcodes)
            {
                var hasHREntity = barcode.HasHumanReadableEntities();
                if (!hasHREntity)
                {
                    continue;
                }

                // Takes the first created item whose TemplateObjectId is this template barcode;
                // barcodes not copied in this batch are left alone.
                DeletedEntity deletedBarcode = listDeletedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == barcode.ID);
                if (deletedBarcode == null)
                {
                    continue;
                }

                if (!(deletedBarcode.LabelEntity is BarcodeEntity barcodeEntity))
                {
                    continue;
                }

                var updatedHREntityIds = new List<Guid>();
                foreach (Guid entityId in barcode.HumanReadableEntities)
                {
                    DeletedEntity deletedhrEntity = listDeletedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == entityId);
                    if (deletedhrEntity == null)
                    {
                        continue;
                    }

                    updatedHREntityIds.Add(deletedhrEntity.LabelEntity.ID);
                }

                // IDs without a copy are dropped; if none had a copy, the copied barcode keeps its
                // original list.
                if (updatedHREntityIds.Count > 0)
                    barcodeEntity.HumanReadableEntities = updatedHREntityIds;
            }
        }

        /// <summary>
        /// Searches only the region-level LabelEntities of template regions, in region order, and
        /// returns a clone of the first match; throws InvalidOperationException when no template
        /// region holds the ID.
        /// </summary>
        public static EntityBase FindAndCloneTemplateObjectById(Design design, Guid templateObjectId)
        {
            foreach (var region in design.TemplateRegions)
            {
                EntityBase entity = region.LabelEntities.FirstOrDefault(x => x.ID == templateObjectId);

                if (entity != null)
                {
                    EntityBase clonedEntity = entity.Clone();
                    return clonedEntity;
                }
            }

            throw new InvalidOperationException("No template object found");
        }

        /// <summary>
        /// Prepares a clone for pasting: data binding is removed so the copy holds data rather than
        /// a field binding. A new ID keeps it from clashing with the source, and region and parent
        /// are cleared so the copy stays detached until it is added somewhere.
        /// </summary>
        public static EntityBase CloneLabelEntityForClipboard(EntityBase labelEntity)
        {
            EntityBase clonedEntity = labelEntity.Clone();

            // Set cloned entity as non bound field to copy template object entities data.
            // Application user wants to copy template object not bound field object.
            if (clonedEntity.SupportsDataBinding)
            {
                IDataBoundEntity dataBoundEntity = clonedEntity as IDataBoundEntity;

                if (dataBoundEntity.IsDataBound)
                {
                    dataBoundEntity.Unbind();
                }
            }

            clonedEntity.ID = Guid.NewGuid();
            clonedEntity.ParentRegion = null;
            clonedEntity.Parent = null;
            return clonedEntity;
        }

        /// <summary>
        /// Reads the whole file into memory and flags the .wmf or .emf extensions, compared
        /// ignoring case, as metafiles before building the entity.
        /// </summary>
        public static ImageEntity CreateImageObject(Region region, string filePath)
        {
            byte[] imageData = null;

            // Open the file stream
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                imageData = new byte[fileStream.Length];
                int totalBytesRead = 0;
                int bytesRead = 0;

                // Stream.Read may return fewer bytes than requested, so reading repeats at the
                // next offset, asking for the remaining count, until Read returns 0 at end of
                // file.
                while ((bytesRead = fileStream.Read(imageData, totalBytesRead, Math.Min((int)fileStream.Length, ((int)fileStream.Length - totalBytesRead)))) > 0)
                {
                    totalBytesRead += bytesRead;
                }
            }

            string extension = Path.GetExtension(filePath);
            bool isMetafile = string.Compare(extension, ".wmf", StringComparison.OrdinalIgnoreCase) == 0
                           || string.Compare(extension, ".emf", StringComparison.OrdinalIgnoreCase) == 0;

            return CreateImageObject(region, imageData, filePath, isMetafile);
        }

        /// <summary>
        /// Byte-only overload: no file path and not treated as a metafile.
        /// </summary>
        public static ImageEntity CreateImageObject(Region region, byte[] imageData)
        {
            return CreateImageObject(region, imageData, string.Empty, false);
        }

        /// <summary>
        /// Creates the entity through EntityFactory from a fixed type Guid and attaches the region,
        /// then calls Initialize before Load receives the image bytes and path.
        /// </summary>
        internal static ImageEntity CreateImageObject(Region region, byte[] imageData, string filePath, bool isMetafile)
        {
            ImageEntity imageEntity = (ImageEntity)EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"));
            imageEntity.ParentRegion = region;
            imageEntity.Initialize();
            imageEntity.Load(imageData, filePath);

            return imageEntity;
        }

        /// <summary>
        /// Builds a background image entity sized to the sub-label and adds the same instance to
        /// every existing label content of the template region, or to label 0 when there are none.
        /// </summary>
        internal static ImageEntity AddBackgroundImageToTemplate(Region templateRegion, string backgroundImage)
        {
            ImageEntity bgImageEntity = UdfObjectHelper.CreateImageObject(templateRegion, backgroundImage);

            bgImageEntity.SetProperty("IsPrePrintedImage", true);
            bgImageEntity.Width = templateRegion.PageProperties.SubLabelWidth;
            bgImageEntity.Height = templateRegion.PageProperties.SubLabelHeight;
            bgImageEntity.Resize(1.0, 1.0);

            // Landscape pages rotate the image 90 degrees about the origin and then shift it by
            // half the size difference; with a 4 by 6 sub-label, x = 3 - 2 = 1 and y = 2 - 3 = -1.
            if (templateRegion.PageProperties.PageOrientation == PageOrientation.Landscape)
            {
                bgImageEntity.Rotate(new PointF(0f, 0f), 90.0);
                double bgImgXShift = (templateRegion.PageProperties.SubLabelWidth / 2.0);
                double bgImgYShift = (templateRegion.PageProperties.SubLabelHeight / 2.0);
                var x = bgImgYShift - bgImgXShift;
                var y = bgImgXShift - bgImgYShift;
                bgImageEntity.Position = new PointF((float)(x), (float)(y));
            }

            // The image is locked in place, kept from printing and selection, and marked as
            // template content.
            bgImageEntity.SizeType = SizingType.AllowSizing;
            bgImageEntity.CanMove = false;
            bgImageEntity.CanPrint = false;
            bgImageEntity.CanSelect = false;
            bgImageEntity.IsTemplate = true;

            // If bitmap original size and bitmap size after resize same then use allow stretching otherwise allow sizing.
            double differenceWidth = Math.Abs(bgImageEntity.Width - bgImageEntity.OriginalBitmapWidth);
            // If resizing left both dimensions within 1/16 of the original bitmap size, the entity
            // allows stretching; otherwise it keeps the AllowSizing set above.
            double differenceHeight = Math.Abs(bgImageEntity.Height - bgImageEntity.OriginalBitmapHeight);
            double maximumChangeAllowed = 1.0 / 16.0;
            if (differenceWidth < maximumChangeAllowed && differenceHeight < maximumChangeAllowed)
            {
                bgImageEntity.SizeType = SizingType.AllowStretching;
            }

            if (templateRegion.LabelContents.Count == 0)
            {
                templateRegion.AddLabelEntity(bgImageEntity, 0, 0);
            }
            else
            {
                foreach (LabelContent labelContent in templateRegion.LabelContents)
                {
                    templateRegion.AddLabelEntity(bgImageEntity, labelContent.LabelNumber);
                }
            }

            return bgImageEntity;
        }

        /// <summary>
        /// Clones an entity into another label with a new ID and no data binding. It places the
        /// clone in the zone with the same ID as the source's zone, or at the label root when the
        /// source isn't in a zone.
        /// </summary>
        internal static EntityBase AddClonedLabelEntity(int labelSurfaceNumber, int labelNumberToInsert, Region region, EntityBase labelEntity, bool isLineMode)
        {
            // Looked up from the source entity, before the clone is in any label.
            Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            EntityBase clonedLabelEntity = labelEntity.Clone();
            clonedLabelEntity.ID = Guid.NewGuid();

            if (clonedLabelEntity.SupportsDataBinding)
            {
                ((IDataBoundEntity)clonedLabelEntity).Unbind();
            }

            // If zone ID is not null then found in container, otherwise on root container
            if (zoneId.HasValue)
                region.AddLabelEntity(clonedLabelEntity, labelNumberToInsert, zoneId.Value);
            else
                region.AddLabelEntity(clonedLabelEntity, labelNumberToInsert);
            return clonedLabelEntity;
        }

        /// <summary>
        /// Wraps the clone made by AddClonedLabelEntity in a DeletedEntity; the zone is looked up
        /// again from the clone after insertion.
        /// </summary>
        internal static DeletedEntity CloneAndAddShapeEntities(int labelSurfaceNumber, int labelNumberToInsert, List<EntityBase> selectedLabelEntities, Region region, EntityBase labelEntity, bool isLineMode)
        {
            EntityBase clonedLabelEntity = AddClonedLabelEntity(labelSurfaceNumber, labelNumberToInsert, region, labelEntity, isLineMode);
            Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(clonedLabelEntity);
            var deletedEntity = new DeletedEntity(clonedLabelEntity, region, labelNumberToInsert, zoneId);
            return deletedEntity;
        }

        /// <summary>
        /// Clones template items into one label and returns one DeletedEntity per cloned non-zone
        /// entity; zones themselves get no record. The entities list collects the matching template
        /// item for each record in the same order, which ConnectMirroredEntities relies on when it
        /// indexes both lists together.
        /// </summary>
        private static List<DeletedEntity> CreateNewZonesAndEntitiesFromTemplate(Region region, List<EntityBase> entitiesToAdd, int labelNumber)
        {
            var listCreatedEntities = new List<DeletedEntity>();
            var entities = new List<EntityBase>();
            foreach (EntityBase entity in entitiesToAdd)
            {
                if (entity is ZoneContainerEntity templateZoneEntity)
                {
                    // Zones are copied empty and their children are cloned one by one below, so
                    // each child gets its own TemplateObjectId.
                    ZoneContainerEntity zone = templateZoneEntity.CreateCopyWithoutEntities();
                    zone.ParentRegion = region;
                    zone.TemplateObjectId = templateZoneEntity.ID;
                    zone.IsTemplate = true;
                    // A zone with the same ZoneId already on the label is reused and relinked to
                    // the template rather than being added a second time; Find(labelNumber)
                    // expects the label content to exist.
                    var existingZone = region.LabelContents.Find(labelNumber).LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(x => x.ZoneId == templateZoneEntity.ZoneId);
                    if (existingZone == null)
                    {
                        region.AddLabelEntity(zone, labelNumber, labelNumber);
                    }
                    else
                    {
                        existingZone.ParentRegion = region;
                        existingZone.TemplateObjectId = templateZoneEntity.ID;
                        existingZone.IsTemplate = true;
                    }

                    foreach (var item in templateZoneEntity.LabelEntities)
                    {
                        EntityBase clonedEntity = item.Clone();
                        clonedEntity.ParentRegion = region;
                        clonedEntity.TemplateObjectId = item.ID;
                        clonedEntity.IsTemplate = true;
                        clonedEntity.Parent = zone;
                        // Children are added by ZoneId, so they land in whichever zone on this
                        // label carries that ZoneId, whether it was newly added or reused.
                        region.AddLabelEntity(clonedEntity, labelNumber, templateZoneEntity.ZoneId);
                        listCreatedEntities.Add(new DeletedEntity(clonedEntity, region, labelNumber, templateZoneEntity.ZoneId));
                        entities.Add(item);
                    }
                }
                else
                {
                    EntityBase clonedEntity = entity.Clone();
                    clonedEntity.ParentRegion = region;
                    clonedEntity.TemplateObjectId = entity.ID;
                    clonedEntity.IsTemplate = true;

                    region.AddLabelEntity(clonedEntity, labelNumber, labelNumber);

                    // Preprinted graphics are moved to the back of the label's drawing order.
                    if (clonedEntity.IsPreprintedGraphic())
                        region.LabelContents.Find(labelNumber).DropEntityToBack(clonedEntity);

                    listCreatedEntities.Add(new DeletedEntity(clonedEntity, region, labelNumber));
                    entities.Add(entity);
                }
            }

            // Relinking runs only after every item is cloned, since links may point to items later
            // in the list.
            ConnectMirroredEntities(entities, listCreatedEntities);
            ConnectBarcodeWithHumanReadableEntities(entities, listCreatedEntities);
            return listCreatedEntities;
        }

        /// <summary>
        /// Rewrites MirrorLinksToEntities on pairs of copied rich text entities so they reference
        /// each other's new IDs instead of template IDs; read-only source text entities are
        /// skipped. Does nothing when no source item has mirror-link data.
        /// </summary>
        private static void ConnectMirroredEntities(List<EntityBase> listSourceTemplateItems, List<DeletedEntity> listCreatedTemplateItems)
        {
            if (!listSourceTemplateItems.Any(e => e.HasMirrorLinkedEntitiesKey()))
                return;

            // sourceIndex stays aligned with listCreatedTemplateItems, so it also advances for
            // non-text items.
            int sourceIndex = 0;

            foreach (EntityBase item in listSourceTemplateItems)
            {
                if (!(item is RichTextEntity))
                {
                    sourceIndex++;
                    continue;
                }

                var sourceTextEntity = (RichTextEntity)item;
                var mirroredEntityId = sourceTextEntity.GetMirrorLinkedEntityIds().FirstOrDefault();
                if (!sourceTextEntity.IsReadOnly)
                {
                    var designEntity = listCreatedTemplateItems[sourceIndex].LabelEntity;
                    RichTextEntity designTextEntity = designEntity as RichTextEntity;
                    // The copy must still carry the same first mirror-link ID as its template
                    // item, and the mirrored partner must itself be among this batch's template
                    // items.
                    if (designTextEntity != null && designTextEntity.GetMirrorLinkedEntityIds().FirstOrDefault() == mirroredEntityId)
                    {
                        var mirroredEntityTemplateIndex = listSourceTemplateItems.IndexOf(listSourceTemplateItems.FirstOrDefault(e => e.ID == mirroredEntityId));
                        if (mirroredEntityTemplateIndex >= 0)
                        {
                            RichTextEntity mirroredDesignTextEntity = listCreatedTemplateItems[mirroredEntityTemplateIndex].LabelEntity as RichTextEntity;
                            if (mirroredDesignTextEntity != null)
                            {
                                // Both sides of the pair are updated, so each copy's link holds
                                // the other copy's ID as a string.
                                designTextEntity.SetProperty("MirrorLinksToEntities",
                                    mirroredDesignTextEntity.ID.ToString());
                                mirroredDesignTextEntity.SetProperty("MirrorLinksToEntities",
                                    designTextEntity.ID.ToString());
                            }
                        }
                    }
                }

                sourceIndex++;
            }
        }

        private static ZoneContainerEntity GetZoneContainer(Guid zoneId, LabelContent labelContent)
        {
            return labelContent.LabelEntities.FindZoneContainer(zoneId);
        }

        /// <summary>
        /// Groups the created clones by region and lets each region remove duplicate lines among
        /// only its own clones.
        /// </summary>
        private static void DeleteDuplicateLines(List<DeletedEntity> listCreatedTemplateItems)
        {
            IEnumerable<IGrouping<Region, DeletedEntity>> regionCollection = listCreatedTemplateItems.GroupBy(x => x.Region);
            foreach (IGrouping<Region, DeletedEntity> entity in regionCollection)
            {
                Region region = entity.Key;
                IEnumerable<EntityBase> entities = entity.Select(x => x.LabelEntity);
                region.DeleteDuplicateLines(entities);
            }
        }

        private static void AddBackgroundImageToDesign(Design design, String backgroundImage)
        {
            if (String.IsNullOrEmpty(backgroundImage) ||
                !File.Exists(backgroundImage))
            { return; }

            for (int regionIndex = 0; regionIndex < design.Regions.Count; regionIndex++)
            {
                Region designRegion = design.Regions[regionIndex];
                Region templateRegion = null;

                if (regionIndex < design.TemplateRegions.Count)
                {
                    templateRegion = design.TemplateRegions[regionIndex];
                }
                else
                {
                    //In single UPC batch no template regions are available, so creating new template region
                    templateRegion = designRegion.Clone(false);
                    templateRegion.LabelContents.Clear();
                    templateRegion.LabelEntities.Clear();
                    templateRegion.GenerateEmptyLabelContents = false;
                    design.TemplateRegions.Add(templateRegion);
                }

                ImageEntity bgImageEntity = AddBackgroundImageToTemplate(templateRegion, backgroundImage);
            }
        }

        private static void RemoveBackgroundImageFromDesign(Design design)
        {
            List<Region> allRegions = design.Regions.Union(design.TemplateRegions).ToList();

            foreach (Region region in allRegions)
            {
                foreach (EntityWithDynamicProperties entity in region.LabelEntities.OfType<EntityWithDynamicProperties>().ToList())
                {
                    if (entity.IsPreprintedGraphic())
                    {
                        region.RemoveLabelEntity(entity);
                    }
                }
            }

            bool templateIsEmpty = true;
            foreach (Region region in design.TemplateRegions)
            {
                region.LabelContents.RemoveEmptyContents();
                if (region.LabelContents.Count > 0)
                    templateIsEmpty = false;
            }

            if (templateIsEmpty)
                design.TemplateRegions.Clear();
        }
        /// <summary>
        /// These are public mutable static fields rather than constants, so other code can change
        /// their values at run time.
        /// </summary>
        public static int START_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 0;
        public static int SIZE_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 4;
    }
}

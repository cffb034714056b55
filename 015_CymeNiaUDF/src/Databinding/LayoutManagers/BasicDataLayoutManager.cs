/*
 * Lays out data-bound label entities in a design's regions from the rows of a data scheme's result
 * table. Apply goes through each scheme column, then each of that column's formats (or one pass
 * with no format), then each sequence repeat, each record and each copy. For each, it clones a
 * prototype built by SetupPrototype, fills it with the record's value and passes it to
 * AddEntityToRegion. AddEntityToRegion either replaces or inserts a line inside a zone container,
 * or adds the entity to the label directly. Every entity displaced along the way is collected into
 * the list that Apply returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.Common;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF.Databinding.LayoutManagers
{
    public class BasicDataLayoutManager : IUdfDataLayoutManager
    {
        #region Consts

        public const int MaxNumberOfLabels = 10000;
        /// <summary>
        /// Bounds for LabelCopies read from the copies column: a parsed 0 becomes 1 and 1500
        /// becomes 999.
        /// </summary>
        public const int MinLabelCopies = 1;
        public const int MaxLabelCopies = 999;
        #endregion
        private static readonly Guid _id = Constants.BasicDataLayoutManagerId;


        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// When set, SetupPrototype uses this exact instance for every format instead of building
        /// one. It then sets that instance's ParentRegion and format properties in place, so the
        /// stored object is changed by each Apply.
        /// </summary>
        private EntityBase _defaultEntityProtoType;

        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            _defaultEntityProtoType = entityBase;
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return _defaultEntityProtoType;
        }


        /// <summary>
        /// Each placement takes the next slot of affectedLabelNumbers and uses the number stored
        /// there as its label number. Placements past the end of the array are skipped. Returns the
        /// entities that were displaced by the new ones.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();

            foreach (DataSourceColumnMetadata udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Single throws unless exactly one result-table column has the scheme column's
                // name.
                var sourceColumnInfo = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataColumnInfo.Name);
                var dataColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(sourceColumnInfo);

                // A value of -1 means the scheme has no label-copies column, so copies stay at 1
                // and LabelCopies is never touched.
                int labelCopiesColumnIndex = -1;

                if(!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    var labelCopiesColumnInfo = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    labelCopiesColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(labelCopiesColumnInfo);
                }
                // With no formats there is one pass with a null format, and the entity goes to the
                // prototype's own ParentRegion.
                bool withColumnFormat = udfDataColumnInfo.ColumnFormats != null && udfDataColumnInfo.ColumnFormats.Any();
                int columnFormatsCount = withColumnFormat ? udfDataColumnInfo.ColumnFormats.Count() : 1;
                for(int formatIndex = 0; formatIndex < columnFormatsCount; formatIndex++)
                {
                    var udfDataColumnFormat = withColumnFormat ? udfDataColumnInfo.ColumnFormats.ToList()[formatIndex] : null;
                    // Slot offset into affectedLabelNumbers. It restarts at 0 for each column and
                    // format, so every column and format fills the same labels.
                    int segmentLabelNumber = 0;
                    var prototype = SetupPrototype(udfDataColumnFormat, design);
                    // The whole record set is laid down again per repeat, and the slots keep
                    // advancing. With 3 records, NumberOfCopies 2 and 2 repeats, the first repeat
                    // uses slots 0–5 and the second uses slots 6–11.
                    for (var sequenceRepeatIdx = 0; sequenceRepeatIdx < udfDataScheme.DataPlacement.SequenceRepeats; sequenceRepeatIdx++)
                    {
                        for (int recordIndex = 0; recordIndex < udfDataScheme.ResultTable.RowCount; recordIndex++)
                        {
                            RichTextDocument currentRecord = udfDataScheme.ResultTable.GetRecord(dataColumnIndex, recordIndex);
                            // One clone per record carries the record's value. Each copy below is
                            // cloned again from it, so no placed entity is shared between labels.
                            EntityBase newEntity = prototype.Clone();
                            var dbEntity = newEntity as IDataBoundEntity;
                            // The prototype type must implement IDataBoundEntity, or the whole
                            // Apply fails.
                            if (dbEntity == null)
                            {
                                throw new InvalidOperationException();
                            }

                            dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                            dbEntity.DataColumn = dataColumnIndex;
                            dbEntity.DataRow = recordIndex;
                            if (withColumnFormat)
                                dbEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(udfDataColumnFormat);
                            // The zone check looks at the format's side region, or at the
                            // prototype's region when there is no format. If any zone container is
                            // there, line breaks in the record text become spaces before the value
                            // is set.
                            var hasWireMarkZone = withColumnFormat
                                                ? design.Regions[udfDataColumnFormat.SideIndex].LabelEntities.Any(x => x is ZoneContainerEntity) 
                                                : prototype.ParentRegion.LabelEntities.Any(x => x is ZoneContainerEntity);
                            if (hasWireMarkZone)
                            {
                                currentRecord.Text = ReplaceEnterOnSpace(currentRecord.Text);
                            }
                            SetValueFromData(dbEntity, currentRecord);
                            // Format properties and bounds are applied again after
                            // SetValueFromData, so the format's values are the final ones on the
                            // entity.
                            if (withColumnFormat)
                            {
                                RestoreColumnFormatProperties(newEntity, udfDataColumnFormat);
                            }

                            int labelCopies = 1;
                            if (labelCopiesColumnIndex != -1)
                            {
                                RichTextDocument lblCopiesRecord = udfDataScheme.ResultTable.GetRecord(labelCopiesColumnIndex, recordIndex);
                                Int32.TryParse(lblCopiesRecord.Text, out labelCopies);
                            }

                            for (int repeatIdx = 0; repeatIdx < udfDataScheme.DataPlacement.NumberOfCopies; repeatIdx++)
                            {
                                // This break only leaves the copy loop. Later records still run,
                                // but they break at once because segmentLabelNumber only grows.
                                if ((repeatIdx + segmentLabelNumber) >= (affectedLabelNumbers.Length))
                                    break;

                                // Example: with affectedLabelNumbers {4,5,6}, segmentLabelNumber
                                // 1, repeatIdx 0 and LabelNumberOffset 2, the label number is
                                // 5+2=7.
                                int labelNumber = affectedLabelNumbers[repeatIdx + segmentLabelNumber] + (withColumnFormat ? udfDataColumnFormat.LabelNumberOffset : 0);
                               
                                Region targetRegion = withColumnFormat ? design.Regions[udfDataColumnFormat.SideIndex] : newEntity.ParentRegion;

                                EntityBase entityToAdd = newEntity.Clone();

                                // Track deleted entities.
                                deletedEntities.AddRange(AddEntityToRegion(entityToAdd, targetRegion, labelNumber, udfDataColumnFormat));

                                // Mirroring needs three things: a region with mirror-linked
                                // entities, a format that targets a zone, and at least one zone
                                // container directly in the region's entities.
                                if (targetRegion.HasMirrorLinkedEntities && udfDataColumnFormat?.ZoneId != null && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any())
                                {
                                    // Finds the region-level zone container that holds the entity
                                    // just added, matched by ID.
                                    ZoneContainerEntity originalZoneContainer = targetRegion.LabelEntities.OfType<ZoneContainerEntity>()
                                                                                                          .Where(zce => zce.LabelEntities.Where(rte => rte.ID == entityToAdd.ID).Any()).FirstOrDefault();

                                    // Find any other max zone on the opposite side of the label.
                                    LabelContent oppositeLabelContent = targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber).FirstOrDefault();
                                    // Looks on the same-numbered label content for a zone
                                    // container other than the original one.
                                    ZoneContainerEntity oppositeZoneContainer = oppositeLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != originalZoneContainer.ID).FirstOrDefault();

                                    // Clone and add the mirror image of the RichTextElement.
                                    EntityBase mirrorEntityToAdd = entityToAdd.Clone();
                                    ColumnFormat mirrorFormat = udfDataColumnFormat.Clone();

                                    if (oppositeZoneContainer == null)
                                    {
                                        // With no such container, the ZoneId of the first
                                        // region-level container whose zone differs from the
                                        // original's becomes the target. A childless clone of the
                                        // original container is given that ZoneId.
                                        Guid newZoneId = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId != originalZoneContainer.ZoneId).FirstOrDefault().ZoneId;
                                        oppositeZoneContainer = (ZoneContainerEntity)originalZoneContainer.Clone(false);
                                        oppositeZoneContainer.ZoneId = newZoneId;
                                        mirrorFormat.ZoneId = newZoneId;
                                    }
                                    else
                                    {
                                        mirrorFormat.ZoneId = oppositeZoneContainer.ZoneId;
                                    }

                                    // The mirror copy goes through the same placement path under
                                    // the mirror format's zone. After that, the opposite
                                    // container's text items are rearranged.
                                    deletedEntities.AddRange(AddEntityToRegion(mirrorEntityToAdd, targetRegion, labelNumber, mirrorFormat));
                                    oppositeZoneContainer.ArrangeTextItems();

                                    ((EntityWithDynamicProperties)mirrorEntityToAdd).SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                    ((EntityWithDynamicProperties)entityToAdd).SetProperty("MirrorLinksToEntities", mirrorEntityToAdd.ID.ToString()); 
                                }

                                // The first region that is not the target, or null when the design
                                // has a single region.
                                var oppositeRegion = design.Regions.FirstOrDefault(region => region != targetRegion);

                                if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide && oppositeRegion != null)
                                {
                                    // The duplicate is cloned from newEntity, not from
                                    // entityToAdd. It goes to the same label number and uses the
                                    // same format, including its zone.
                                    deletedEntities.AddRange(AddEntityToRegion(newEntity.Clone(), oppositeRegion, labelNumber, udfDataColumnFormat));
                                }
                                if( labelCopiesColumnIndex != -1 )
                                {
                                    var lbl = targetRegion.LabelContents.Find(labelNumber);
                                    if (lbl != null)
                                    {
                                        lbl.LabelCopies =  Math.Max(MinLabelCopies , Math.Min(labelCopies, MaxLabelCopies));
                                    }
                                }
                                // When the region generates empty label contents and its last
                                // printable label number equals its content count, a blank
                                // line-mode label is duplicated from the first affected label
                                // number.
                                if (targetRegion.GenerateEmptyLabelContents
                                 && targetRegion.LabelContents.LastPrintableLabelNbr == targetRegion.LabelContents.Count())
                                {
                                    // Duplicate a blank 'template' label and use the first label number affected by the operation.
                                    targetRegion.DuplicateLineModeLabel(affectedLabelNumbers[0], targetRegion.LabelContents.LastPrintableLabelNbr);

                                    IEnumerable<Region> regionsExceptTarget = design.Regions.Where(r => r != targetRegion);

                                    // Sync all other regions' LabelContents with the target region.
                                    foreach (Region otherRegion in regionsExceptTarget)
                                    {
                                        // Only regions whose content count now differs from the
                                        // target's are extended, which keeps all sides at the same
                                        // number of labels.
                                        if (otherRegion.LabelContents.Count() != targetRegion.LabelContents.Count())
                                        {
                                            otherRegion.DuplicateLineModeLabel(affectedLabelNumbers[0], targetRegion.LabelContents.LastPrintableLabelNbr);
                                        }
                                    }
                                }
                            }
                            // Advances past the slots used by this record's copies. For example,
                            // NumberOfCopies 3 moves the offset from 0 to 3.
                            segmentLabelNumber += udfDataScheme.DataPlacement.NumberOfCopies;
                        }
                    }
                }
            }
            return deletedEntities;
        }

        /// <summary>
        /// Override point for subclasses that need to change how a record's value is written into
        /// the entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        private string ReplaceEnterOnSpace(string str)
        {
            // Only the exact Environment.NewLine sequence is replaced; other line-break forms stay
            // in the text.
            return str.Replace(Environment.NewLine, " ");

        }

        /// <summary>
        /// Places one entity on a label and returns whatever it displaced. With a zone id in the
        /// format, it works on the matching zone container. Without one, it adds to the label
        /// directly, first removing any entity with the same TemplateObjectId when a template id is
        /// involved.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            ExceptionHelper.EnsureArgumentNotNull(entityBase, "entityBase");
            ExceptionHelper.EnsureArgumentNotNull(region, "region");

            var deletedEntities = new List<DeletedEntity>();
            if (columnFormat?.ZoneId != null)
            {
                // If the label exists but has no container for this zone, the entity is not added
                // and no deleted entry is produced.
                var labelContent = region.LabelContents.Find(labelNumber);
                if (labelContent != null)
                {
                    var zoneContainerEntity = labelContent.LabelEntities.FindZoneContainer(columnFormat.ZoneId.Value);
                    if (zoneContainerEntity != null)
                    {
                        // A zone format must carry a LineNumber; reading Value on a null one
                        // throws.
                        int targetLineNumber = columnFormat.LineNumber.Value;
                        var textEntities = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>();
                        RichTextEntity originalTextEntity;
                        //  if the format doesn't specify a template object id
                        //  go by old behavior which is to find the entity by the line number
                        //  rather than the templateobjectid.
                        if(columnFormat.TemplateObjectId == Guid.Empty)
                        {
                            originalTextEntity = textEntities.FirstOrDefault(r => r.LineNumber == targetLineNumber);
                        }
                        else
                        {
                            originalTextEntity = textEntities.FirstOrDefault(r => r.TemplateObjectId == columnFormat.TemplateObjectId);
                            if(originalTextEntity != null)
                                targetLineNumber = originalTextEntity.LineNumber;
                            //  make sure to update the target entity line number
                            //  to the original entity line number we just found
                            ((RichTextEntity)entityBase).LineNumber = targetLineNumber;
                        }

                        // For wiremarked containers, this records the highest line that has been
                        // written to as the last original text line.
                        if (zoneContainerEntity.IsWiremarked && targetLineNumber > zoneContainerEntity.LineNumberOfLastOriginalText)
                        {
                            zoneContainerEntity.LineNumberOfLastOriginalText = targetLineNumber;
                        }

                        if (originalTextEntity != null)
                        {
                            // The new entity inherits the mirror link of the entity it replaces,
                            // so mirror pairs survive a refill.
                            if (originalTextEntity.HasMirrorLinkedEntitiesKey())
                            {
                                string id = originalTextEntity.GetStringProperty("MirrorLinksToEntities");
                                ((EntityWithDynamicProperties)entityBase).SetProperty("MirrorLinksToEntities", id);
                            }
                            //  the target entity was found, so replace it with our entity
                            zoneContainerEntity.LabelEntities[targetLineNumber] = entityBase;
                            // Obtaining deleted entities to track the deletion for KIV data purposes
                            var deletedEntity = new DeletedEntity(originalTextEntity, originalTextEntity.ParentRegion, labelNumber, new Guid(columnFormat.ZoneId.Value.ToString()),
                                                            zoneContainerEntity.IsWiremarked?zoneContainerEntity.LineNumberOfLastOriginalText: (int?)null);
                            deletedEntities.Add(deletedEntity);//Add to the list of deleted entities
                        }
                        else
                        {
                            //  the target entity wasn't found, so we need to do an insert
                            //  to make sure the neighbouring entities are pushed over
                            zoneContainerEntity.LabelEntities.Insert(((RichTextEntity)entityBase).LineNumber, entityBase);
                        }
                    }
                }
                else
                {
                    // With no label content for this number yet, the region adds the entity under
                    // the given zone.
                    region.AddLabelEntity(entityBase, labelNumber, columnFormat.ZoneId.Value);
                }
            }
            else
            {
                // if (isPartOfTemplate) i.e. , entityBase has a TemplateObjectId or we have a TemplateObjectId from the columnFormat
                // else , handle it as before. 
                if(columnFormat != null && !columnFormat.TemplateObjectId.Equals(Guid.Empty) || !entityBase.TemplateObjectId.Equals(Guid.Empty))
                {
                    var labelContent = region.LabelContents.CreateLabelContent(labelNumber);
                    var labelEntity = labelContent.LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                    if (labelEntity != null)
                    {
                        region.RemoveLabelEntity(labelEntity, labelNumber, false, false);
                        // Obtaining deleted entities to track the deletion for KIV data purposes
                        var deletedEntity = new DeletedEntity(labelEntity, region, labelNumber, null, null);
                        deletedEntities.Add(deletedEntity);
                    }
                }
                // Reached for every non-zone placement, whether or not an entity was removed.
                region.AddLabelEntity(entityBase, labelNumber);
            }

            return deletedEntities;

        }

        private void RestoreColumnFormatProperties(EntityBase entityBase, ColumnFormat format)
        {
            // When DefaultProperties is null, EntityBounds are also skipped here, unlike in
            // SetupPrototype, which applies them on their own.
            if (format == null || (format.DefaultProperties == null)) return;
            format.DefaultProperties.ApplyTo(entityBase);
            if(format.EntityBounds.HasValue){
                var rect = format.EntityBounds.Value;
                entityBase.Position = rect.Location;
                entityBase.Width = rect.Width;
                entityBase.Height = rect.Height; 
            }
        }

        /// <summary>
        /// Chooses the prototype in this order: the stored default prototype; else a clone of the
        /// template entity whose ID equals the format's TemplateObjectId; else a new factory object
        /// of the format's entity type. It then applies the format's region, properties, line
        /// number, bounds and rotation anchor.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            EntityBase entityBase = GetDefaultEntityProtoType();
            if (entityBase == null)
            {
                if(columnFormat != null && !columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    //  go through each region in the template, look for objects with the specified
                    //  TemplateObjectId. If found, clone it and use it as our prototype. 
                    entityBase = design.TemplateRegions
                                       .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => new { r = r, e = e })
                                       .Where(a => a.e.ID.Equals(columnFormat.TemplateObjectId))
                                       .Select(a => a.e.Clone())
                                       .FirstOrDefault();
                    if(entityBase == null) // if not found, then create a new object
                    {
                        entityBase = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entityBase.Initialize();
                    }
                    // set the prototype's TemplateObjectId, so that we have the needed
                    // data to clone the prototype each time we are adding an entity to the label.
                    entityBase.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    // With no format, a fixed entity type id is used.
                    entityBase = EntityFactory.GetLabelObject(columnFormat?.EntityTypeId ?? new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
                    entityBase.Initialize();                    
                }
            }

            // A format's SideIndex picks the region. Otherwise an existing ParentRegion is kept,
            // or the first region is used.
            if (columnFormat != null)
                entityBase.ParentRegion = design.Regions[columnFormat.SideIndex];
            else if (entityBase.ParentRegion == null)
                entityBase.ParentRegion = design.Regions.First();

            if (columnFormat != null)
            {
                if (columnFormat.DefaultProperties != null)
                {
                    columnFormat.DefaultProperties.ApplyTo(entityBase);
                }
                // Zone formats give rich text prototypes their line number; LineNumber must have a
                // value.
                if (columnFormat.ZoneId.HasValue)
                {
                    var entity = entityBase as RichTextEntity;
                    if (entity != null)
                    {
                        entity.LineNumber = columnFormat.LineNumber.Value;
                    }
                }
                if(columnFormat.EntityBounds.HasValue)
                {
                    var rect = columnFormat.EntityBounds.Value;
                    entityBase.Position = rect.Location;
                    entityBase.Width = rect.Width;
                    entityBase.Height = rect.Height;
                }
                if (columnFormat.RotationAnchor != null)
                {
                    entityBase.SetRotationAnchorPoint(columnFormat.RotationAnchor);
                }
            }
            return entityBase;
        }
    }
}

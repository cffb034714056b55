/*
 * Binds the rows of a data scheme's result table onto label entities in a design. Apply goes
 * through each scheme column and each of its formats, and SetupPrototype builds a prototype entity
 * for each one. For every row it then does one of two things: it clones that prototype and places
 * copies on labels through AddEntityToRegion, or, for fixed data sets or when GetEntitiesCallback
 * is set, it writes the row into existing entities without placing them. Entities made for one row
 * are mirror-linked to each other. Every replaced or reused entity is collected as a DeletedEntity
 * and returned.
 */
using PE.UDF.Enumerations;
using PE.UDF.Extension_Methods;
using CymeNia.Common;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Extensions;
using PE.LabelEditor.Mobile.ExtensionMethods;
using Region = CymeNia.UDF.Region;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace PE.LabelEditor.Mobile
{
    public class MobileDataLayoutManager : IUdfDataLayoutManager
    {
        /// <summary>
        /// When set, SetupPrototype uses this instead of deriving a prototype from the column
        /// format. AddEntityToRegion also reads its parent zone container and line number, so it
        /// matters even when a format is present.
        /// </summary>
        private EntityBase _defaultEntityProtoType;

        public const int MaxNumberOfLabels = 10000;

        /// <summary>
        /// Static, so it is shared by all instances. It receives the row count, the affected label
        /// number at the current format index and the prototype. The returned entities receive the
        /// row data in order, and Apply does not place them on labels.
        /// </summary>
        public static Func<int, int, EntityBase, EntityWithDynamicProperties[]> GetEntitiesCallback { get; set; }

        public Guid Id => _id;

        private static readonly Guid _id = new Guid("133A8869-AE7E-4E2D-A739-8559A48A4081");

        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            _defaultEntityProtoType = entityBase;
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return _defaultEntityProtoType;
        }

        /// <summary>
        /// The contents of affectedLabelNumbers are read by format index when the callback is used,
        /// and by copy position in the placement path. In the placement path it needs at least rows
        /// times NumberOfCopies entries.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design,
            int[] affectedLabelNumbers)
        {
            var containsZoneContainers = false;
            List<DeletedEntity> deletedEntities = new();
            EntityWithDynamicProperties[] entities = null;
            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Single throws if the result table has no column with this name, or more than
                // one.
                var columnInfo = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataColumnInfo.Name);
                var columnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(columnInfo);
                var hasFormats = udfDataColumnInfo.ColumnFormats != null && udfDataColumnInfo.ColumnFormats.Any();
                // A column with no formats still makes one pass with a null format, so the
                // prototype comes from the default or from the fallback in SetupPrototype.
                var numberOfFormats = hasFormats ? udfDataColumnInfo.ColumnFormats.Count() : 1;

                for (var f = 0; f < numberOfFormats; f++)
                {
                    var columnFormat = hasFormats ? udfDataColumnInfo.ColumnFormats.ToList()[f] : null;
                    int copyCounter = 0;

                    var protoTypes = new List<EntityBase> { SetupPrototype(columnFormat, design) };
                    // Entities mirror-linked to the prototype in its region are processed
                    // alongside it, and each gets its own clone for every row.
                    protoTypes.AddRange(protoTypes.First().ParentRegion.GetAllMirrorLinkedEntities((protoTypes.First())));

                    var rows = udfDataScheme.ResultTable.RowCount;
                    // Fixed data sets bind into existing entities, starting at the prototype
                    // itself and taking every later one in order.
                    if (protoTypes.First().HasFixedDataSetKey())
                    {
                        bool first = false; 
                        var test = new List<EntityWithDynamicProperties>();
                        if (protoTypes.First().HasMultiLabelDataSetKey())
                        {
                            // For a multi-label set the candidates are all fixed-key entities on
                            // the first side, in their stored order.
                            var fixedEntities = design.FirstSide.LabelEntities.Where(e => e.HasFixedDataSetKey());
                            foreach (EntityWithDynamicProperties entity in fixedEntities)
                            {
                                if (entity.ID == protoTypes.First().ID)
                                    first = true;

                                if (first)
                                    test.Add(entity);

                            }
                        }
                        else
                        {
                            var entities1 = protoTypes.First().GetFixedDataSet();
                            foreach (EntityWithDynamicProperties entity in entities1)
                            {
                                if (entity.ID == protoTypes.First().ID)
                                    first = true;
                            
                                if (first)
                                    test.Add(entity);
                           
                            }
                        }
                        entities = test.ToArray();
                        // Extra result rows are dropped: with 8 rows and 5 entities from the
                        // prototype onward, rows becomes 5.
                        if (rows > entities.Count()) rows = entities.Count();
                    }
                    else if (GetEntitiesCallback != null)
                    {
                        // Passes the entry at the format index f, not one chosen per row.
                        entities = GetEntitiesCallback(rows, affectedLabelNumbers[f], protoTypes.First());
                        if (rows > entities.Count()) rows = entities.Count();
                    }

                    for (var r = 0; r < rows; r++)
                    {
                        var newEntities = new List<EntityWithDynamicProperties>();
                        foreach (var entityBase in protoTypes)
                        {
                            var data = udfDataScheme.ResultTable.GetRecord(columnIndex, r);
                            EntityBase clone;
                            // When a fixed set or the callback supplied entities, row r writes
                            // into entities[r], or into the last entity if the array is shorter.
                            // Otherwise a fresh clone of the prototype is made for the row.
                            if (entityBase.HasFixedDataSetKey() || GetEntitiesCallback != null)
                            {
                                if (r < entities.Length)
                                    clone = entities[r];
                                else
                                    clone = entities[entities.Length - 1];

                                // Each reused fixed-set entity is recorded as a DeletedEntity on
                                // the first region with label number 0, so it shows up in the
                                // returned list.
                                if (entityBase.HasFixedDataSetKey())
                                    deletedEntities.Add(new DeletedEntity(clone, design.Regions.First(), 0));
                            }
                            else
                            {
                                clone = entityBase.Clone();
                            }

                            // Every entity bound here must implement IDataBoundEntity; any other
                            // type aborts the whole Apply with InvalidOperationException.
                            var dbEntity = clone as IDataBoundEntity;
                            if (dbEntity == null)
                            {
                                throw new InvalidOperationException();
                            }

                            // These fields record which scheme, column, row and format the
                            // entity's value came from.
                            dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                            dbEntity.DataColumn = columnIndex;
                            dbEntity.DataRow = r;
                            if (hasFormats) dbEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);
                            // Recomputed for every entity, so the alignment pass after the loops
                            // depends on the region of the last entity processed. It stays false
                            // when no rows are processed.
                            containsZoneContainers = hasFormats
                                ? design.Regions[columnFormat.SideIndex].LabelEntities
                                    .Any(x => x is ZoneContainerEntity)
                                : entityBase.ParentRegion.LabelEntities.Any(x => x is ZoneContainerEntity);

                            // When the target region holds zone containers, line breaks in the
                            // cell text become spaces before the value is set.
                            if (containsZoneContainers) data.Text = data.Text.Replace(Environment.NewLine, " ");
                            
                            SetValueFromData(dbEntity, data);
                            try
                            {
                                if (dbEntity is BarcodeEntity barcodeEntity && barcodeEntity.Value != string.Empty)
                                {
                                    BarcodeLayoutHelper.AdjustBarcode((BarcodeEntity)dbEntity);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure whose inner exception is an ArgumentException leaves
                                // the barcode unadjusted and binding continues. Any other
                                // exception propagates out of Apply.
                                if (e.InnerException is ArgumentException) // Issue was that the Barcode has value could not have the max length.  Not sure just avoid for now.
                                {

                                }
                                else
                                    throw;
                            }

                            // Only freshly cloned entities are placed on labels; entities from a
                            // fixed set or from the callback are not placed here.
                            if (!clone.HasFixedDataSetKey() && GetEntitiesCallback == null)
                            {
                                for (var c = 0; c < udfDataScheme.DataPlacement.NumberOfCopies; c++)
                                {
                                    // Label numbers are used in blocks of NumberOfCopies per row,
                                    // each plus the format's LabelNumberOffset. With 2 copies, row
                                    // 0 uses entries 0 and 1 and row 1 uses entries 2 and 3.
                                    var labelNumber = affectedLabelNumbers[c + copyCounter] + (hasFormats ? columnFormat.LabelNumberOffset : 0);
                                    var targetRegion = hasFormats ? design.Regions[columnFormat.SideIndex] : clone.ParentRegion;
                                    // The same clone object is added to every copy's label, and it
                                    // is listed once per copy in newEntities.
                                    deletedEntities.AddRange(AddEntityToRegion(clone, targetRegion, labelNumber, columnFormat));
                                    newEntities.Add((EntityWithDynamicProperties)clone);
                                    if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide)
                                    {
                                        // The second-side copy is a separate clone placed in the
                                        // first region that is not the target. It is not added to
                                        // newEntities, so it is not mirror-linked.
                                        deletedEntities.AddRange(AddEntityToRegion(clone.Clone(), design.Regions.FirstOrDefault(region => region != targetRegion), labelNumber, columnFormat));
                                    }
                                }
                            }
                        }

                        // Links the entities produced for this row, one per prototype and copy.
                        MirrorLinkNewEntities(newEntities);

                        // copyCounter is declared inside the format loop, so every format reads
                        // affectedLabelNumbers from the start again.
                        copyCounter += udfDataScheme.DataPlacement.NumberOfCopies;
                    }
                }
            }

            // Remove empty label contents which may have resulted from the update
            foreach (var region in design.Regions)
            {
                // Covers every label content index of every region, not only the affected labels.
                region.RemoveEmptyLabelContents(Enumerable.Range(0, region.LabelContents.Count), false);
            }

            // Align with container alignment if this is a totally formatted data (zone container)
            if (containsZoneContainers)
            {
                // Only zone containers on the first region are realigned. Each takes the vertical
                // alignment of its first child when that child is rich text.
                foreach (var zoneContainer in design.Regions[0].LabelEntities.OfType<ZoneContainerEntity>())
                {
                    var firstRichText = zoneContainer.LabelEntities.FirstOrDefault() as RichTextEntity;
                    if (firstRichText != null) zoneContainer.VerticalAlignment = firstRichText.VerticalTextAlignment;
                }
            }
            
            return deletedEntities;
        }

        /// <summary>
        /// Gives each entity a MirrorLinksToEntities property listing the IDs of the others, comma
        /// separated: with IDs A, B and C, A gets "B,C". With one entity or none, nothing is set.
        /// </summary>
        private static void MirrorLinkNewEntities(List<EntityWithDynamicProperties> newEntitiesToMirrorLink)
        {
            if (newEntitiesToMirrorLink.Count > 1)
            {
                foreach (var entity in newEntitiesToMirrorLink)
                {
                    var entitiesToLinkTo = newEntitiesToMirrorLink.Select(e => e.ID).ToList();
                    entitiesToLinkTo.Remove(entity.ID);

                    entity.SetProperty("MirrorLinksToEntities", string.Join(",", entitiesToLinkTo));
                }
            }
        }

        /// <summary>
        /// Override point for how cell data is written into a bound entity; the base lets the
        /// entity set its own value.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        /// <summary>
        /// Returns the entities removed or replaced on the label. Zone placement is used when the
        /// format has a zone id, or, without one, when the default prototype sits in a zone
        /// container. Otherwise the entity goes directly onto the label.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            var deletedEntities = new List<DeletedEntity>();
            var zoneId = columnFormat?.ZoneId;
            if (!zoneId.HasValue && _defaultEntityProtoType?.Parent is ZoneContainerEntity)
                zoneId = ((ZoneContainerEntity)_defaultEntityProtoType.Parent).ZoneId;

            int? lineNumber = null;
            // A line is set only when the default prototype is rich text, not based on the entity
            // being placed. It comes from the format if there is one, else from the prototype.
            if (_defaultEntityProtoType is RichTextEntity) lineNumber = columnFormat != null ? columnFormat.LineNumber : ((RichTextEntity)_defaultEntityProtoType).LineNumber;

            if (zoneId.HasValue)
            {
                var labelContent = region.LabelContents.Find(labelNumber);
                // A label that is missing, or holds only a preprinted graphic, is first set up as
                // a duplicate of the label that holds the default prototype's zone container.
                if (labelContent == null || (labelContent.LabelEntities.Count == 1 && labelContent.LabelEntities.First().IsPreprintedGraphic()))
                {
                    // Set up for line mode
                    var richTextEntity = _defaultEntityProtoType as RichTextEntity;
                    // Requires the default prototype to be a rich text entity; its parent zone
                    // container locates the base label.
                    var lineModeBaseLabelNumber = region.GetZoneContainerLabelContentNumber(richTextEntity.ParentZoneContainer).LabelNumber;

                    if (labelContent == null) labelContent = region.CreateLabelContent(labelNumber);
                    region.DuplicateLineModeLabel(lineModeBaseLabelNumber, labelNumber);
                }

                if (labelContent != null)
                {
                    // The entity joins the matching container and takes the container's vertical
                    // alignment; the cast assumes it is rich text.
                    var zoneContainer = labelContent.LabelEntities.FindZoneContainer(zoneId.Value);
                    if (zoneContainer != null)
                    {
                        ((RichTextEntity)entityBase).VerticalTextAlignment = zoneContainer.VerticalAlignment;
                        entityBase.Parent = zoneContainer;

                        // Remove entity on the line number, if it exists
                        var oldText = zoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(r => r.LineNumber == lineNumber.Value);
                        // On a wiremarked container, a line past the last original text moves that
                        // marker up to this line.
                        if (zoneContainer.IsWiremarked && lineNumber.Value > zoneContainer.LineNumberOfLastOriginalText)
                        {
                            zoneContainer.LineNumberOfLastOriginalText = lineNumber.Value;
                        }

                        // Existing text on the same line is replaced by the new text.
                        if (oldText != null)
                        {
                            // The old text is recorded with this region and label number so it
                            // appears in the result.
                            region.RemoveLabelEntity(oldText, labelNumber, zoneId.Value);
                            deletedEntities.Add(oldText.CreateDeletedEntity(region, labelNumber));
                        }
                        zoneContainer.AddLabelEntity(entityBase);
                        // The container itself is added to the label after its child list is
                        // updated.
                        region.AddLabelEntity(zoneContainer, labelNumber);
                    }
                }
                else
                {
                    // Reached only when labelContent is null: a clone of the entity's current
                    // parent container is added to that single label.
                    List<int> i = new List<int>();
                    i.Add(labelNumber);
                    var newContainer = (ZoneContainerEntity)entityBase.Parent.Clone();
                    region.AddLabelEntity(newContainer, i);

                }

                // Works on the entity's parent after the steps above, which is the matched
                // container when one was found.
                var zc = (ZoneContainerEntity)entityBase.Parent;
                if (zc != null && zc.IsWiremarked)
                {
                    zc.UpdateWiremarkLinkedEntitiesText(entityBase as RichTextEntity);
                }

                // Centered containers restack and rearrange their lines after the change.
                if (zc != null && zc.VerticalAlignment == VerticalAlignment.Center)
                {
                    zc.AddRemoveLinesToStackedText(true);
                    zc.ArrangeTextItems();
                }

            }
            else
            {
                // An entity tied to a template first removes, from the label, any entity already
                // bound to the same template, or else the template entity itself. The removed
                // entity is reported as deleted.
                if (!entityBase.TemplateObjectId.Equals(Guid.Empty))
                {
                    var labelContent = region.LabelContents.CreateLabelContent(labelNumber);
                    // Get any entity that has the same template id, or else the template entity itself
                    var templateEntity = labelContent.LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                    if (templateEntity == null)
                    {
                        templateEntity = entityBase.GetTemplateEntity<EntityBase>(); ;
                    }

                    if (templateEntity != null)
                    {
                        region.RemoveLabelEntity(templateEntity, labelNumber);

                        var deletedEntity = new DeletedEntity(templateEntity, region, labelNumber);
                        deletedEntities.Add(deletedEntity);
                    }
                }

                // Rich text that belongs to a zone container is not added directly to the label.
                if (!(entityBase is RichTextEntity t && t.ParentZoneContainer != null)) region.AddLabelEntity(entityBase, labelNumber);
            }

            return deletedEntities;
        }

        /// <summary>
        /// Builds the entity that each row will clone. The default prototype is used if set.
        /// Otherwise a template object is found by id in the design regions, then in the template
        /// regions, and cloned; failing that, a new entity of the format's type is made. Format
        /// settings are then applied over whichever was chosen.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            // This is the stored default itself, not a copy, so the format settings below change
            // the default prototype.
            var entity = GetDefaultEntityProtoType();
            if (entity == null)
            {
                if (columnFormat != null && !columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    // The design regions are searched only among non-container entities; the
                    // template regions are searched in full.
                    var prototype =
                                    design.Regions.SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                                        .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    if (prototype == null)
                    {
                        prototype = design.TemplateRegions.SelectMany(r => r.LabelEntities, (r, e) => e)
                            .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    }

                    if (prototype != null) entity = prototype.Clone();
                    else
                    {
                        entity = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entity.Initialize();
                    }
                    // Also runs when no template object was found, in which case the entity is
                    // built from the format's entity type.
                    entity.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    // Reached with a null columnFormat when there is no default prototype, which
                    // then falls back to a rich text entity.
                    entity = EntityFactory.GetLabelObject(columnFormat?.EntityTypeId ?? new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
                    entity.Initialize();
                }
            }

            if (columnFormat != null)
            {
                // The format's side index chooses the prototype's region here and the target
                // region in Apply.
                entity.ParentRegion = design.Regions[columnFormat.SideIndex];

                if (columnFormat.DefaultProperties != null)
                {
                    columnFormat.DefaultProperties.ApplyTo(entity);
                }

                if (columnFormat.ZoneId.HasValue)
                {
                    var richTextEntity = entity as RichTextEntity;
                    if (richTextEntity != null)
                    {
                        // A format with a zone id must also carry a line number, since
                        // LineNumber.Value is read for rich text.
                        richTextEntity.LineNumber = columnFormat.LineNumber.Value;
                    }
                }

                if (columnFormat.EntityBounds.HasValue)
                {
                    var columnBounds = columnFormat.EntityBounds.Value;
                    entity.Position = columnBounds.Location;
                    entity.Width = columnBounds.Width;
                    entity.Height = columnBounds.Height;
                }

                if (columnFormat.RotationAnchor.HasValue)
                {
                    entity.SetRotationAnchorPoint(columnFormat.RotationAnchor);
                }
            }
            else if (entity.ParentRegion == null)
                entity.ParentRegion = design.Regions.First();

            return entity;
        }
    }
}

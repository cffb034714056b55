using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF
{
    /// <summary>
    /// One side of a design: its size in inches, the ribbon (fore) and tape (back) colours, the
    /// page layout and its labels. <see cref="LabelEntities"/> holds every top-level entity of the
    /// side once; each label lists the entities that stand on it.
    /// </summary>
    public class Region
    {
        public Region()
        {
            PageProperties = new PageProperties();
            LabelContents = new LabelContentCollection();
            LabelEntities = new EntityCollection();
            ForeColor = Color.FromArgb(255, 0, 0, 0);
            BackColor = Color.FromArgb(255, 255, 255, 255);
            GenerateEmptyLabelContents = true;
        }

        public Design OwnerDesign { get; set; }

        public RegionType RegionType { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The ribbon colour.
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// The tape colour.
        /// </summary>
        public Color BackColor { get; set; }

        public PageProperties PageProperties { get; private set; }

        public LabelContentCollection LabelContents { get; private set; }

        public EntityCollection LabelEntities { get; private set; }

        /// <summary>
        /// In line mode, whether an empty label is kept after the last one for the user to fill.
        /// </summary>
        public bool GenerateEmptyLabelContents { get; set; }

        #region Adding entities

        public void AddLabelEntity(EntityBase entity, int labelNumber)
        {
            AddToLabel(entity, LabelContents.CreateLabelContent(labelNumber));
        }

        public void AddLabelEntity(EntityBase entity, int startLabelNumber, int endLabelNumber)
        {
            AddLabelEntity(entity, startLabelNumber, endLabelNumber, 1, LabelProcessingDirection.Horizontal, 1);
        }

        public void AddLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers)
        {
            foreach (int labelNumber in labelNumbers)
                AddLabelEntity(entity, labelNumber);
        }

        /// <summary>
        /// Puts the entity on every <paramref name="everyNLabels"/>th label from the start label to
        /// the end label, counted in the processing direction.
        /// </summary>
        public void AddLabelEntity(EntityBase entity, int startLabelNumber, int endLabelNumber, int everyNLabels,
            LabelProcessingDirection direction, int verticalOverride)
        {
            foreach (int labelNumber in GetPlacementLabelNumbers(startLabelNumber, endLabelNumber, everyNLabels, direction, verticalOverride))
                AddLabelEntity(entity, labelNumber);
        }

        public void AddLabelEntity(EntityBase entity, int startLabelNumber, int endLabelNumber, int everyNLabels,
            LabelProcessingDirection direction, int verticalOverride, Guid zoneId)
        {
            AddLabelEntity(entity, GetPlacementLabelNumbers(startLabelNumber, endLabelNumber, everyNLabels, direction, verticalOverride), zoneId);
        }

        /// <summary>
        /// Puts the entity into the zone container with the zone id on the label. A label that has
        /// no such zone yet gets an empty copy of that zone from another label of the region.
        /// </summary>
        public void AddLabelEntity(EntityBase entity, int labelNumber, Guid zoneId)
        {
            ZoneContainerEntity zone = GetZoneContainer(zoneId, labelNumber, true);
            if (zone == null)
                throw new InvalidOperationException("The region has no zone container with the id " + zoneId + ".");

            entity.ParentRegion = this;
            if (!zone.LabelEntities.Contains(entity))
                zone.AddLabelEntity(entity);
            UpdateLastPrintableLabelNbr(labelNumber);
        }

        public void AddLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers, Guid zoneId)
        {
            foreach (int labelNumber in labelNumbers)
                AddLabelEntity(entity, labelNumber, zoneId);
        }

        private void AddToLabel(EntityBase entity, LabelContent content)
        {
            entity.ParentRegion = this;
            if (!content.LabelEntities.Contains(entity))
                content.LabelEntities.Add(entity);
            if (!LabelEntities.Contains(entity))
                LabelEntities.Add(entity);
            UpdateLastPrintableLabelNbr(content.LabelNumber);
        }

        private void UpdateLastPrintableLabelNbr(int labelNumber)
        {
            if (labelNumber > LabelContents.LastPrintableLabelNbr)
                LabelContents.LastPrintableLabelNbr = labelNumber;
        }

        private IEnumerable<int> GetPlacementLabelNumbers(int startLabelNumber, int endLabelNumber, int everyNLabels,
            LabelProcessingDirection direction, int verticalOverride)
        {
            var labelNumbers = new List<int>();
            int step = Math.Max(1, everyNLabels);
            for (int count = startLabelNumber; count <= endLabelNumber; count += step)
            {
                // A count in the processing order is turned into the label's own number.
                labelNumbers.Add(direction == LabelProcessingDirection.Horizontal && verticalOverride <= 1
                    ? count
                    : LabelLocation.GetNormalizedLabelNumber(this, direction, count, verticalOverride, startLabelNumber));
            }

            return labelNumbers;
        }

        #endregion

        #region Removing entities

        /// <summary>
        /// Takes the entity off every label and out of the region.
        /// </summary>
        public bool RemoveLabelEntity(EntityBase entity)
        {
            bool removed = false;
            if (entity.Parent is ZoneContainerEntity zone)
                removed = zone.RemoveLabelEntity(entity);

            foreach (LabelContent content in LabelContents.Where(c => c.LabelEntities.Contains(entity)).ToList())
                removed |= content.LabelEntities.Remove(entity);

            removed |= LabelEntities.Remove(entity);
            return removed;
        }

        /// <summary>
        /// Takes the entity off one label; it leaves the region when it stands on no label any more.
        /// With <paramref name="deleteEmptyContents"/> a label left without entities is removed.
        /// With <paramref name="arrangeZoneLines"/> the lines of the entity's zone container are
        /// renumbered and stacked again.
        /// </summary>
        public void RemoveLabelEntity(EntityBase entity, int labelNumber, bool deleteEmptyContents = false, bool arrangeZoneLines = false)
        {
            LabelContent content = LabelContents.Find(labelNumber);
            if (content == null)
                return;

            if (entity.Parent is ZoneContainerEntity zone && content.LabelEntities.Contains(zone))
            {
                zone.RemoveLabelEntity(entity);
                if (arrangeZoneLines && zone.LabelEntities.Count > 0)
                {
                    zone.RenumberLines();
                    zone.ArrangeTextItems();
                }
            }
            else
            {
                content.LabelEntities.Remove(entity);
                if (!entity.Contents.Any())
                    LabelEntities.Remove(entity);
            }

            if (deleteEmptyContents && content.LabelEntities.Count == 0)
                LabelContents.Remove(content);
        }

        public void RemoveLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers, bool deleteEmptyContents = false, bool arrangeZoneLines = false)
        {
            foreach (int labelNumber in labelNumbers.ToList())
                RemoveLabelEntity(entity, labelNumber, deleteEmptyContents, arrangeZoneLines);
        }

        /// <summary>
        /// Takes the entity out of the zone container with the zone id on every label.
        /// </summary>
        public void RemoveLabelEntity(EntityBase entity, Guid zoneId)
        {
            RemoveLabelEntity(entity, LabelContents.Select(c => c.LabelNumber).ToList(), zoneId);
        }

        public void RemoveLabelEntity(EntityBase entity, int labelNumber, Guid zoneId)
        {
            RemoveLabelEntity(entity, new[] { labelNumber }, zoneId);
        }

        /// <summary>
        /// Takes the entity out of the zone container with the zone id on each label.
        /// </summary>
        public void RemoveLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers, Guid zoneId, bool deleteEmptyContents = false, bool arrangeZoneLines = false)
        {
            foreach (int labelNumber in labelNumbers.ToList())
            {
                LabelContent content = LabelContents.Find(labelNumber);
                ZoneContainerEntity zone = content?.LabelEntities.FindZoneContainer(zoneId);
                if (zone == null)
                    continue;

                zone.RemoveLabelEntity(entity);
                if (arrangeZoneLines && zone.LabelEntities.Count > 0)
                {
                    zone.RenumberLines();
                    zone.ArrangeTextItems();
                }

                if (deleteEmptyContents && content.LabelEntities.Count == 0)
                    LabelContents.Remove(content);
            }
        }

        /// <summary>
        /// Removes every entity bound to the data scheme and returns the removals, so they can be
        /// undone.
        /// </summary>
        public IEnumerable<DeletedEntity> RemoveBoundLabelEntities(Guid dataSchemeId)
        {
            var deletedEntities = new List<DeletedEntity>();
            List<EntityBase> boundEntities = LabelEntities.GetAllEntities()
                .Where(e => e is IDataBoundEntity bound && bound.DataSchemeId == dataSchemeId)
                .ToList();

            foreach (EntityBase entity in boundEntities)
            {
                ZoneContainerEntity zone = entity.Parent as ZoneContainerEntity;
                foreach (LabelContent content in entity.Contents.ToList())
                {
                    deletedEntities.Add(new DeletedEntity(entity, this, content.LabelNumber, zone?.ZoneId,
                        zone != null && zone.IsWiremarked ? zone.LineNumberOfLastOriginalText : (int?)null));
                }
            }

            foreach (DeletedEntity deletedEntity in deletedEntities)
                deletedEntity.RemoveEntityFromRegion();

            return deletedEntities;
        }

        #endregion

        #region Finding

        /// <summary>
        /// The entity of the region with the ID, inside a container or not, or null.
        /// </summary>
        public EntityBase Find(Guid entityId)
        {
            return LabelEntities.GetAllEntities().FirstOrDefault(e => e.ID == entityId);
        }

        /// <summary>
        /// The zone container with the zone id on the label. When the label has none and
        /// <paramref name="createIfMissing"/> is set, an empty copy of the zone of another label is
        /// put on it (the label is made if needed).
        /// </summary>
        public ZoneContainerEntity GetZoneContainer(Guid zoneId, int labelNumber, bool createIfMissing = false)
        {
            LabelContent content = LabelContents.Find(labelNumber);
            ZoneContainerEntity zone = content?.LabelEntities.FindZoneContainer(zoneId);
            if (zone != null || !createIfMissing)
                return zone;

            ZoneContainerEntity pattern = LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId);
            if (pattern == null)
                return null;

            zone = pattern.CreateCopyWithoutEntities();
            AddToLabel(zone, LabelContents.CreateLabelContent(labelNumber));
            return zone;
        }

        #endregion

        #region Line mode

        /// <summary>
        /// Removes the existing lines that share a line number with one of the new lines.
        /// </summary>
        public IList<DeletedEntity> DeleteDuplicateLines(IEnumerable<EntityBase> newObjects)
        {
            return UdfLabelContentHelper.DeleteDuplicateLines(this, newObjects);
        }

        /// <summary>
        /// Makes label <paramref name="toLabelNumber"/> as a blank copy of the lines of label
        /// <paramref name="fromLabelNumber"/>, unless it already exists.
        /// </summary>
        public void DuplicateLineModeLabel(int fromLabelNumber, int toLabelNumber)
        {
            if (LabelContents.Find(toLabelNumber) != null)
                return;

            UdfLabelContentHelper.CreateDuplicateLineModeLabelContentsForData(this, fromLabelNumber, toLabelNumber, new List<int> { toLabelNumber });
        }

        #endregion

        #region Labels

        /// <summary>
        /// The label with the given number; it is made when the region has none.
        /// </summary>
        public LabelContent CreateLabelContent(int labelNumber)
        {
            return LabelContents.CreateLabelContent(labelNumber);
        }

        /// <summary>
        /// Puts an empty label at the number; that label and the ones after it move one number up.
        /// </summary>
        public LabelContent InsertLabel(int labelNumber)
        {
            ShiftLabels(labelNumber, 1);
            return LabelContents.CreateLabelContent(labelNumber);
        }

        /// <summary>
        /// Puts label <paramref name="toLabelNumber"/> in after the pattern of label
        /// <paramref name="fromLabelNumber"/> (its length and blank copies of its zone containers).
        /// </summary>
        public LabelContent InsertLabelContent(int fromLabelNumber, int toLabelNumber)
        {
            return LabelContents.InsertLabelFromLabel(this, fromLabelNumber, toLabelNumber);
        }

        /// <summary>
        /// Takes the label out of the region: its entities leave the region when they stand on no
        /// other label, and the labels after it move one number down. Returns what the label held,
        /// or null when the region has no such label.
        /// </summary>
        public RemovedContent DeleteLabel(int labelNumber)
        {
            return DeleteLabel(labelNumber, true);
        }

        /// <summary>
        /// Takes the label out of the region, the labels after it moving one number down; with
        /// <paramref name="removeOrphanedEntities"/> its entities that stand on no other label leave
        /// the region too. Returns what the label held, or null when the region has no such label.
        /// </summary>
        public RemovedContent DeleteLabel(int labelNumber, bool removeOrphanedEntities)
        {
            LabelContent content = LabelContents.Find(labelNumber);
            if (content == null)
                return null;

            var removed = new RemovedContent(labelNumber);
            foreach (EntityBase entity in content.LabelEntities.ToList())
            {
                removed.LabelEntities.Add(new RemovedContent.RemovedEntity(entity, null));
                content.LabelEntities.Remove(entity);
                if (removeOrphanedEntities && !entity.Contents.Any())
                    LabelEntities.Remove(entity);
            }

            LabelContents.Remove(content);
            ShiftLabels(labelNumber + 1, -1);
            if (LabelContents.LastPrintableLabelNbr > 0 && LabelContents.LastPrintableLabelNbr >= labelNumber)
                LabelContents.LastPrintableLabelNbr--;

            return removed;
        }

        /// <summary>
        /// Removes the labels among the numbers that show nothing (no entity, or only zone
        /// containers whose lines are blank); the labels after each move one number down. With
        /// <paramref name="keepLastEmptyLabel"/> one empty label after the last filled one is kept.
        /// </summary>
        public void RemoveEmptyLabelContents(IEnumerable<int> labelNumbers, bool keepLastEmptyLabel)
        {
            int lastFilled = LabelContents.Where(c => !IsEmptyLabel(c)).Select(c => c.LabelNumber).DefaultIfEmpty(-1).Max();
            foreach (int labelNumber in labelNumbers.Distinct().OrderByDescending(n => n).ToList())
            {
                LabelContent content = LabelContents.Find(labelNumber);
                if (content == null || !IsEmptyLabel(content))
                    continue;
                if (keepLastEmptyLabel && labelNumber == lastFilled + 1)
                    continue;

                DeleteLabel(labelNumber);
            }
        }

        private static bool IsEmptyLabel(LabelContent content)
        {
            return content.LabelEntities.All(e => e is ZoneContainerEntity zone
                && zone.LabelEntities.All(line => line is RichTextEntity text && string.IsNullOrEmpty(text.Value?.Text)));
        }

        /// <summary>
        /// The label that holds the zone container.
        /// </summary>
        public LabelContent GetZoneContainerLabelContentNumber(ZoneContainerEntity zoneContainer)
        {
            return LabelContents.FirstOrDefault(c => c.LabelEntities.Contains(zoneContainer));
        }

        /// <summary>
        /// The numbers of the labels the entity stands on, directly or inside a zone container.
        /// </summary>
        public IList<int> GetLabelEntityLabelContents(EntityBase entity)
        {
            return LabelContents.Where(c => c.LabelEntities.GetAllEntities().Contains(entity)).Select(c => c.LabelNumber).ToList();
        }

        /// <summary>
        /// Puts the entities of each label, and those of the region, in drawing order (back to
        /// front by z-order; entities with the same z-order keep their order).
        /// </summary>
        public void SortByZOrder()
        {
            foreach (LabelContent content in LabelContents)
            {
                List<EntityBase> sorted = content.LabelEntities.OrderBy(e => e.ZOrder).ToList();
                for (int i = 0; i < sorted.Count; i++)
                    content.LabelEntities.SetIndexToItem(i, sorted[i]);
            }

            List<EntityBase> sortedRegion = LabelEntities.OrderBy(e => e.ZOrder).ToList();
            for (int i = 0; i < sortedRegion.Count; i++)
                LabelEntities.SetIndexToItem(i, sortedRegion[i]);
        }

        private void ShiftLabels(int fromLabelNumber, int offset)
        {
            foreach (LabelContent content in LabelContents.Where(c => c.LabelNumber >= fromLabelNumber))
                content.LabelNumber += offset;
        }

        #endregion

        #region Data binding and links

        /// <summary>
        /// The entities of each label, by label number, counting the lines of zone containers.
        /// </summary>
        public Dictionary<int, List<EntityBase>> GetEntitiesByLabelNumber()
        {
            return LabelContents.ToDictionary(c => c.LabelNumber, c => c.LabelEntities.GetNonContainerEntities().ToList());
        }

        /// <summary>
        /// The entities bound to the data scheme.
        /// </summary>
        public IEnumerable<EntityBase> GetDataAllBoundEntites(Guid dataSchemeId)
        {
            return LabelEntities.GetNonContainerEntities()
                .Where(e => e is IDataBoundEntity bound && bound.IsDataBound && bound.DataSchemeId == dataSchemeId)
                .ToList();
        }

        /// <summary>
        /// The given entities and, for each bound to data, the entities of all labels filled from
        /// the same data column of the same scheme (one per data row).
        /// </summary>
        public static EntityBase[] GetAllRelatedDataBoundEntites(Dictionary<int, List<EntityBase>> entitiesByLabelNumber, params EntityBase[] entities)
        {
            var related = new List<EntityBase>();
            foreach (EntityBase entity in entities)
            {
                if (!related.Contains(entity))
                    related.Add(entity);

                if (!(entity is IDataBoundEntity bound) || !bound.IsDataBound || bound.DataSchemeId == Guid.Empty)
                    continue;

                foreach (EntityBase other in entitiesByLabelNumber.Values.SelectMany(v => v))
                {
                    if (other is IDataBoundEntity otherBound && otherBound.IsDataBound
                        && otherBound.DataSchemeId == bound.DataSchemeId && otherBound.DataColumn == bound.DataColumn
                        && other.GetType() == entity.GetType() && !related.Contains(other))
                    {
                        related.Add(other);
                    }
                }
            }

            return related.ToArray();
        }

        /// <summary>
        /// The entities of GetAllRelatedDataBoundEntites, by the number of the label they stand on
        /// (labels holding none are left out).
        /// </summary>
        public static Dictionary<int, EntityBase[]> GetAllRelatedDataBoundEntitesByLabelNumber(Dictionary<int, List<EntityBase>> entitiesByLabelNumber, params EntityBase[] entities)
        {
            var related = new HashSet<EntityBase>(GetAllRelatedDataBoundEntites(entitiesByLabelNumber, entities));
            return entitiesByLabelNumber
                .Select(pair => new KeyValuePair<int, EntityBase[]>(pair.Key, pair.Value.Where(related.Contains).ToArray()))
                .Where(pair => pair.Value.Length > 0)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// The mirror linked entities of the region that stand on the given side.
        /// </summary>
        public IEnumerable<EntityBase> GetAllMirrorLinkedEntitiesOnTheSameSide(int side)
        {
            return LabelEntities.GetNonContainerEntities()
                .Where(e => e.HasMirrorLinkedEntitiesKey() && e.GetMirroredSide() == side)
                .ToList();
        }

        /// <summary>
        /// The entities of the region whose format is linked.
        /// </summary>
        public IEnumerable<EntityBase> GetAllFormatLinkedEntities()
        {
            return LabelEntities.GetNonContainerEntities().Where(e => e.IsFormatLinkedEntity()).ToList();
        }

        /// <summary>
        /// Takes each entity off all its labels and out of the region. With
        /// <paramref name="shouldCheckEmptyContent"/> the labels left without entities are removed.
        /// </summary>
        public void RemoveLabelEntites(IEnumerable<EntityBase> entities, bool shouldCheckEmptyContent = false)
        {
            var labelNumbers = new List<int>();
            foreach (EntityBase entity in entities.ToList())
            {
                labelNumbers.AddRange(GetLabelEntityLabelContents(entity));
                RemoveLabelEntity(entity);
            }

            if (shouldCheckEmptyContent)
            {
                foreach (int labelNumber in labelNumbers.Distinct())
                {
                    LabelContent content = LabelContents.Find(labelNumber);
                    if (content != null && content.LabelEntities.Count == 0)
                        LabelContents.Remove(content);
                }
            }
        }

        #endregion

        #region Mirror links

        /// <summary>
        /// Whether any entity of the region is mirror linked to another.
        /// </summary>
        public bool HasMirrorLinkedEntities
        {
            get { return LabelEntities.GetAllEntities().Any(e => e.HasMirrorLinkedEntitiesKey()); }
        }

        /// <summary>
        /// The entities of the region the entity is mirror linked to, either way round.
        /// </summary>
        public IEnumerable<EntityBase> GetAllMirrorLinkedEntities(EntityBase entity)
        {
            List<Guid> linkedIds = entity.GetMirrorLinkedEntityIds().ToList();
            return LabelEntities.GetNonContainerEntities()
                .Where(e => e != entity && (linkedIds.Contains(e.ID) || e.GetMirrorLinkedEntityIds().Contains(entity.ID)))
                .ToList();
        }

        public bool IsLabelEntityLinked(EntityBase entity)
        {
            return entity.GetMirrorLinkedEntityIds().Any() || entity.IsFormatLinkedEntity();
        }

        /// <summary>
        /// Links again, line by line, the two zone containers of a label whose lines mirror each
        /// other, after lines were added or removed.
        /// </summary>
        public void EnsureEntitiesAreMirrorLinked(LabelContent labelContent)
        {
            List<ZoneContainerEntity> zones = labelContent.LabelEntities.OfType<ZoneContainerEntity>()
                .Where(z => z.LabelEntities.Any(e => e.HasMirrorLinkedEntitiesKey()))
                .ToList();
            if (zones.Count != 2)
                return;

            foreach (RichTextEntity line in zones[0].LabelEntities.OfType<RichTextEntity>())
            {
                RichTextEntity mirror = zones[1].LabelEntities.OfType<RichTextEntity>().FirstOrDefault(e => e.LineNumber == line.LineNumber);
                if (mirror == null)
                    continue;

                line.SetProperty("MirrorLinksToEntities", mirror.ID.ToString());
                mirror.SetProperty("MirrorLinksToEntities", line.ID.ToString());
            }
        }

        #endregion

        /// <summary>
        /// A copy of the region's size, colours, page layout, labels and entities; the copied
        /// entities get IDs of their own. Callers clone with either flag and print the copy or
        /// empty it, so both copy the labels and entities.
        /// </summary>
        public Region Clone(bool cloneLabelContents)
        {
            Region region = new Region
            {
                OwnerDesign = OwnerDesign,
                Width = Width,
                Height = Height,
                ForeColor = ForeColor,
                BackColor = BackColor,
                GenerateEmptyLabelContents = GenerateEmptyLabelContents,
                PageProperties = PageProperties.Clone()
            };
            region.LabelContents.LastPrintableLabelNbr = LabelContents.LastPrintableLabelNbr;

            var clones = new Dictionary<EntityBase, EntityBase>();
            foreach (EntityBase entity in LabelEntities)
            {
                EntityBase clone = entity.Clone();
                clone.ParentRegion = region;
                clones.Add(entity, clone);
                region.LabelEntities.Add(clone);
            }

            foreach (LabelContent content in LabelContents)
            {
                LabelContent contentClone = region.LabelContents.CreateLabelContent(content.LabelNumber);
                contentClone.OverrideLabelLength = content.OverrideLabelLength;
                contentClone.LabelCopies = content.LabelCopies;
                contentClone.RowCopies = content.RowCopies;
                foreach (EntityBase entity in content.LabelEntities)
                {
                    if (clones.TryGetValue(entity, out EntityBase clone))
                        contentClone.LabelEntities.Add(clone);
                }
            }

            return region;
        }
    }
}

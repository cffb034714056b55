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
        public void RemoveLabelEntity(EntityBase entity, int labelNumber, bool deleteEmptyContents, bool arrangeZoneLines)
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

        public void RemoveLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers, bool deleteEmptyContents, bool arrangeZoneLines)
        {
            foreach (int labelNumber in labelNumbers.ToList())
                RemoveLabelEntity(entity, labelNumber, deleteEmptyContents, arrangeZoneLines);
        }

        /// <summary>
        /// Takes the entity out of the zone container with the zone id on each label.
        /// </summary>
        public void RemoveLabelEntity(EntityBase entity, IEnumerable<int> labelNumbers, Guid zoneId, bool deleteEmptyContents, bool arrangeZoneLines)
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
        /// A copy of the region's size, colours and page layout. With
        /// <paramref name="cloneLabelContents"/> the labels and their entities are copied too; the
        /// copied entities get IDs of their own.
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

            if (!cloneLabelContents)
                return region;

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

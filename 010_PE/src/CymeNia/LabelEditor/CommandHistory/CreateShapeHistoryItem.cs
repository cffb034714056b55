/*
 * Undo history for entities created on labels. CreateShapeHistoryItem holds one or more
 * CreatedEntity records and forwards Undo and Redo to each of them; in line mode, Redo then
 * deletes duplicate lines once per region. CreatedEntity stores the region, the label numbers and
 * the optional zone. Its Undo removes the entity, or for rich text with a fixed data set key only
 * blanks the text. Its Redo adds the entity back, and in a zone it first creates missing labels
 * and then refreshes the zone containers that hold it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using CymeNia.DataProviders;
using System.Collections.ObjectModel;

// ReSharper disable once CheckNamespace
using Region = CymeNia.UDF.Region;
namespace CymeNia.LabelEditor.CommandHistory
{
    public class CreateShapeHistoryItem : IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly CreatedEntity[] _createdEntities;
        private readonly bool _isLineMode;
        /// <summary>
        /// Affected label numbers are computed once at construction and are not recomputed after
        /// Undo or Redo.
        /// </summary>
        private readonly int[] _affectedLabels;

        public CreateShapeHistoryItem(bool isLineMode, Region region, EntityBase labelEntity, int labelNumber, Guid? zoneID)
        {
            _isLineMode = isLineMode;
            // A single created entity is wrapped in a one-element array, so both constructors
            // share the same Undo and Redo paths.
            _createdEntities = new[] { new CreatedEntity(region, labelEntity, labelNumber, zoneID) };
            _affectedLabels = EntityBaseExtensions.GetLabelNumbers(_createdEntities.Select(x => x.LabelEntity)).ToArray();
        }

        public CreateShapeHistoryItem(bool isLineMode, IEnumerable<CreatedEntity> createdEntities)
        {
            _isLineMode = isLineMode;
            _createdEntities = createdEntities.ToArray();
            _affectedLabels = EntityBaseExtensions.GetLabelNumbers(createdEntities.Select(x => x.LabelEntity)).ToArray();
        }

        /// <summary>
        /// Each access builds a new list of the entities, resolved through
        /// CreatedEntity.LabelEntity.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities => new ReadOnlyCollection<EntityBase>(_createdEntities.Select(x => x.LabelEntity).ToList());

        public void Undo()
        {
            foreach (var createdEntity in _createdEntities)
            {
                createdEntity.Undo();
            }
        }

        public void Redo()
        {
            foreach (var createdEntity in _createdEntities)
            {
                createdEntity.Redo();
            }

            if (_isLineMode)
            {
                // Grouping by region means DeleteDuplicateLines runs once per region with only
                // that region's entities; three entities spread over two regions give two calls.
                var entitiesPerRegion = _createdEntities.GroupBy(x => x.Region);
                foreach (var entities in entitiesPerRegion)
                {
                    var region = entities.Key;
                    var labelEntities = entities.Select(x => x.LabelEntity);
                    LabelContentHelper.DeleteDuplicateLines(region, labelEntities);
                }
            }
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            // Returns the numbers captured at construction.
            return _affectedLabels;
        }

        IEnumerable<EntityBase> GetEntites()
        {
            return _createdEntities.Select(e => e.LabelEntity).ToList();
        }
    }

    /// <summary>
    /// Remembers where one entity was created, so it can be removed and later added back to the
    /// same region, labels and zone.
    /// </summary>
    public class CreatedEntity
    {
        private readonly Region _region;
        /// <summary>
        /// One constructor sets a range and the other a single label number; LabelNumbers prefers
        /// the range whenever it is non-null.
        /// </summary>
        private readonly LabelRange _labelRange;
        private readonly int _labelNumber;
        private readonly Guid? _zoneId;
        private readonly Guid _labelEntityId;
        private EntityBase _labelEntity;
        /// <summary>
        /// Set only for a rich text entity with a fixed data set key, from its text at
        /// construction; it stays null for other entities.
        /// </summary>
        private readonly string _originalFixedEntityValue;

        public CreatedEntity(Region region, EntityBase labelEntity, LabelRange labelRange, Guid? zoneId)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelRange = labelRange;
            _zoneId = zoneId;
            // The ID is kept so that LabelEntity can look the entity up in the region again if the
            // cached reference is null.
            _labelEntityId = labelEntity.ID;

            if (labelEntity.HasFixedDataSetKey() && labelEntity is RichTextEntity ent) _originalFixedEntityValue = ent.Value.Text;
        }

        public CreatedEntity(Region region, EntityBase labelEntity, int labelNumber, Guid? zoneId = null)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelNumber = labelNumber;
            _zoneId = zoneId;
            _labelEntityId = labelEntity.ID;

            if (labelEntity.HasFixedDataSetKey() && labelEntity is RichTextEntity ent) _originalFixedEntityValue = ent.Value.Text;
        }

        public Region Region { get { return _region; } }
        /// <summary>
        /// The lookup result is cached in the field, so the region is searched at most once while
        /// the result is non-null.
        /// </summary>
        public EntityBase LabelEntity { get { return _labelEntity ?? (_labelEntity = _region.Find(_labelEntityId)); } }
        /// <summary>
        /// With no range and a label number of 5, this yields a single-element sequence holding 5.
        /// </summary>
        public IEnumerable<int> LabelNumbers { get { return _labelRange != null ? _labelRange.Labels : new[] { _labelNumber }; } }
        public Guid? ZoneId => _zoneId;

        /// <summary>
        /// Zone membership is checked first, so an entity in a zone is removed even when it has a
        /// fixed data set key.
        /// </summary>
        public void Undo()
        {
            if (ZoneId != null)
                Region.RemoveLabelEntity(LabelEntity, LabelNumbers, ZoneId.Value);
            else if (LabelEntity.HasFixedDataSetKey())
            {
                // Fixed data set key entities stay on the label, and only their text is emptied.
                if (LabelEntity is RichTextEntity ent) ent.Value.Text = string.Empty;
            }
            else Region.RemoveLabelEntity(LabelEntity, LabelNumbers);
        }

        public void Redo()
        {
            if (ZoneId != null)
            {
                foreach (var labelNumber in LabelNumbers)
                {
                    // Any missing label is inserted first, using the number one lower clamped at
                    // zero as the second argument: label 4 gives 3 and label 0 gives 0.
                    var existingLabel = Region.LabelContents.Find(labelNumber);
                    if (existingLabel is null)
                        Region.LabelContents.InsertLabelFromLabel(Region, Math.Max(0, labelNumber - 1), labelNumber);
                }

                Region.AddLabelEntity(LabelEntity, LabelNumbers, ZoneId.Value);

                // Every zone container in the region that now holds the entity has its wiremark,
                // stacked lines and layout refreshed.
                foreach (var zoneContainer in Region.LabelEntities.OfType<ZoneContainerEntity>().Where(z=>z.LabelEntities.Contains(LabelEntity)))
                {
                    if (zoneContainer.IsWiremarked)
                    {
                        // Stopping and then starting the wiremark makes it restart with the
                        // re-added entity in place.
                        zoneContainer.StopWireMark();
                        zoneContainer.StartWireMark();
                    }

                    zoneContainer.AddRemoveLinesToStackedText(true);
                    zoneContainer.ArrangeTextItems();
                }
                        
                // Only this entity is passed, so the duplicate-line check is limited to its lines.
                LabelContentHelper.DeleteDuplicateLines(Region, new[] { LabelEntity });
            }

            else if (LabelEntity.HasFixedDataSetKey()) { if (LabelEntity is RichTextEntity ent) ent.Value.Text = _originalFixedEntityValue; }
            else Region.AddLabelEntity(LabelEntity, LabelNumbers);
        }
    }
}

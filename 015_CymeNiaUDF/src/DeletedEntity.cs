/*
 * Records enough about an entity to put it back on, or take it off, the labels of a region for
 * undo and redo. It stores the entity, its region, either one label number or a label range, and
 * for zone text the zone ID and wiremark line. AddEntityToRegion and RemoveEntityFromRegion mirror
 * each other: zone entities go through the zone-aware Region calls, fixed data set rich text only
 * has its text restored or cleared, and everything else is added to or removed from each label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.Common;
using CymeNia.UDF.Extensions;
using CymeNia.UDF.Databinding;

namespace CymeNia.UDF
{
    public class DeletedEntity
    {
        private readonly Guid _labelEntityId;
        private EntityBase _labelEntity;
        private readonly string _originalFixedEntityValue;

        /// <summary>
        /// Single-label form: LabelRange stays null, so GetLabelNumbers yields just labelNumber.
        /// </summary>
        public DeletedEntity(EntityBase labelEntity, Region region, int labelNumber, Guid? zoneId = null, int? lastLineOfOriginalText = null) 
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            Region = region;
            LabelNumber = labelNumber;
            ZoneId = zoneId;
            LastLineOfOriginalText = lastLineOfOriginalText;

            // Fixed data set rich text is undone by restoring this captured text rather than by
            // re-adding the entity.
            if (labelEntity.HasFixedDataSetKey() && labelEntity is RichTextEntity)
                _originalFixedEntityValue = ((RichTextEntity)labelEntity).Value.Text;
        }

        /// <summary>
        /// Range form: LabelNumber stays 0 and the label numbers come from labelRange.
        /// </summary>
        public DeletedEntity(EntityBase labelEntity, Region region, LabelRange labelRange, Guid? zoneId, int? lastLineOfOriginalText)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            Region = region;
            LabelRange = labelRange;
            ZoneId = zoneId;
            LastLineOfOriginalText = lastLineOfOriginalText;

            if (labelEntity.HasFixedDataSetKey() && labelEntity is RichTextEntity)
                _originalFixedEntityValue = ((RichTextEntity)labelEntity).Value.Text;
        }

        public EntityBase LabelEntity
        {
            get
            {
                // When no instance is held, the entity is looked up in Region by the ID captured
                // at construction.
                if (_labelEntity == null)
                    _labelEntity = Region.Find(_labelEntityId);

                return _labelEntity;
            }
        }

        public Region Region { get; }

        public Guid? ZoneId { get; }

        public int? LastLineOfOriginalText { get; }

        public int LabelNumber { get; }

        private LabelRange LabelRange { get; }

        public bool DeleteEmptyContentsOnRedo { get; set; } = false;

        public void AddEntityToRegion()
        {
            // Materialized once because the same numbers are walked by several loops and passed to
            // Region.
            List<int> allLabelNumbers = GetLabelNumbers().ToList();
            // A template entity replaces any entity on these labels that shares its
            // TemplateObjectId, so the restore does not leave two copies.
            if(LabelEntity.IsTemplate)
            {
                foreach (int labelNumber in allLabelNumbers)
                    RemoveExistingTemplateEntity(labelNumber);
            }


            if (ZoneId != null)
            {
                Region.AddLabelEntity(LabelEntity, allLabelNumbers, ZoneId.Value);

                // A recorded line means the zone was wiremarked when the entity was deleted; each
                // label's zone container gets that state back. Find must return content for every
                // label here, since its result is dereferenced.
                if (LastLineOfOriginalText != null)
                {
                    foreach (int labelNumber in allLabelNumbers)
                    {
                        LabelContent labelContent = Region.LabelContents.Find(labelNumber);

                        ZoneContainerEntity zoneContainerEntity = labelContent.LabelEntities.FindZoneContainer(ZoneId.Value);

                        zoneContainerEntity.IsWiremarked = true;
                        zoneContainerEntity.LineNumberOfLastOriginalText = LastLineOfOriginalText.Value;
                    }
                }
            }
            else if (LabelEntity.HasFixedDataSetKey())
            {
                // Only the text is restored; the entity itself stays on the label, because
                // RemoveEntityFromRegion only empties it.
                var richTextEntity = _labelEntity as RichTextEntity;
                if (richTextEntity != null)
                {
                    richTextEntity.Value.Text = _originalFixedEntityValue;
                }
            }
            else
            {
                Region.AddLabelEntity(LabelEntity, allLabelNumbers);
            }
        }

        public void RemoveEntityFromRegion()
        {
            IEnumerable<int> allLabelNumbers = GetLabelNumbers();

            if (ZoneId != null)
            {
                Region.RemoveLabelEntity(LabelEntity, allLabelNumbers, ZoneId.Value, DeleteEmptyContentsOnRedo, true);
            }
            else if (LabelEntity.HasFixedDataSetKey())
            {
                var entity = _labelEntity as RichTextEntity;
                if (entity != null)
                {
                    entity.Value.Text = string.Empty;
                }
            }
            else
            {
                //We want to remove this label entity on the specified labels on which it's placed.
                if (LabelEntity.IsEntityObjectCopiedToAllOrX())
                {
                    foreach (int labelNumber in allLabelNumbers)
                    {
                        Guid thisLabelEntityObjectCopyId;
                        LabelEntity.GetObjectCopiedId(out thisLabelEntityObjectCopyId);

                        //Since the LabelEntity object originally placed in the label contents != LabelEntity passed to the function.
                        EntityWithDynamicProperties labelEntityOnThisLabel =
                            Region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>().FirstOrDefault(e =>
                            {
                                Guid entityObjectCopiedId;
                                return e.GetObjectCopiedId(out entityObjectCopiedId) 
                                    && (entityObjectCopiedId == thisLabelEntityObjectCopyId);
                            });

                        Region.RemoveLabelEntity(labelEntityOnThisLabel ?? LabelEntity, labelNumber, DeleteEmptyContentsOnRedo, false);
                    }
                }
                else
                    Region.RemoveLabelEntity(LabelEntity, allLabelNumbers, DeleteEmptyContentsOnRedo, false);
            }
        }

        public bool ContainsLabelNumber(int labelNumber)
        {
            // Example: built with label 3 and no range, ContainsLabelNumber(3) is true and
            // ContainsLabelNumber(4) is false.
            return LabelRange == null
                       ? LabelNumber == labelNumber
                       : LabelRange.Labels.Contains(labelNumber);
        }

        public IEnumerable<int> GetLabelNumbers()
        {
            return LabelRange == null
                       ? new[] { LabelNumber }
                       : LabelRange.Labels;
        }

        private void RemoveExistingTemplateEntity(int labelNumber)
        {
            if (!LabelEntity.IsTemplate)
                return;

            var labelContent = Region.LabelContents.Find(labelNumber);

            if(labelContent != null)
            {
                var entitiesToRemove = from entity in labelContent.LabelEntities
                                       where entity.TemplateObjectId == LabelEntity.TemplateObjectId
                                       select entity;


                // ToArray snapshots the matches so removing them does not change LabelEntities
                // while the query still walks it.
                foreach(var entity in entitiesToRemove.ToArray())
                    Region.RemoveLabelEntity(entity, labelNumber, true, false);
            }
        }
    }
}

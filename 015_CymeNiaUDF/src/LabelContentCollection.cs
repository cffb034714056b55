using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF
{
    /// <summary>
    /// The labels of a region, kept in label number order.
    /// </summary>
    public class LabelContentCollection : Collection<LabelContent>
    {
        /// <summary>
        /// The number of the last label that is printed.
        /// </summary>
        public int LastPrintableLabelNbr { get; set; }

        /// <summary>
        /// The label with the given number, or null.
        /// </summary>
        public LabelContent Find(int labelNumber)
        {
            return this.FirstOrDefault(c => c.LabelNumber == labelNumber);
        }

        /// <summary>
        /// The label with the given number; it is made, in its place in the order, when the region
        /// has none.
        /// </summary>
        public LabelContent CreateLabelContent(int labelNumber)
        {
            LabelContent content = Find(labelNumber);
            if (content == null)
            {
                content = new LabelContent(labelNumber);
                Add(content);
            }

            return content;
        }

        /// <summary>
        /// Makes label <paramref name="toLabelNumber"/> after the pattern of label
        /// <paramref name="fromLabelNumber"/>: the same label length, and a copy of each zone
        /// container with its lines left blank and unbound. When the number is taken, that label
        /// and the ones after it move one number up.
        /// </summary>
        public LabelContent InsertLabelFromLabel(Region region, int fromLabelNumber, int toLabelNumber)
        {
            LabelContent fromContent = Find(fromLabelNumber);

            if (Find(toLabelNumber) != null)
                ShiftLabelNumbers(toLabelNumber, 1);

            LabelContent content = CreateLabelContent(toLabelNumber);
            if (fromContent == null)
                return content;

            content.OverrideLabelLength = fromContent.OverrideLabelLength;

            foreach (ZoneContainerEntity zone in fromContent.LabelEntities.OfType<ZoneContainerEntity>().ToList())
            {
                ZoneContainerEntity newZone = (ZoneContainerEntity)zone.Clone();
                newZone.ParentRegion = region;
                foreach (RichTextEntity line in newZone.LabelEntities.OfType<RichTextEntity>())
                {
                    line.Value.Text = string.Empty;
                    line.DataSchemeId = Guid.Empty;
                    line.RemoveObjectCopiedPropertiesFromEntity();
                }

                region.LabelEntities.Add(newZone);
                content.LabelEntities.Add(newZone);
            }

            return content;
        }

        /// <summary>
        /// The zone id of the zone container that holds the entity, or null when the entity sits
        /// directly on its labels.
        /// </summary>
        public Guid? FindZoneIdByLabelEntity(EntityBase entity)
        {
            foreach (LabelContent content in this)
            {
                foreach (ZoneContainerEntity zone in content.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    if (zone.LabelEntities.Contains(entity))
                        return zone.ZoneId;
                }
            }

            return null;
        }

        /// <summary>
        /// The numbers of the labels the entity stands on, directly or inside a zone container.
        /// </summary>
        public LabelRange FindLabelEntity(EntityBase entity)
        {
            LabelRange range = new LabelRange();
            foreach (LabelContent content in this)
            {
                if (content.LabelEntities.GetAllEntities().Contains(entity))
                    range.AddLabel(content.LabelNumber);
            }

            return range;
        }

        /// <summary>
        /// Moves the entity to the front of every label it stands on.
        /// </summary>
        public void PullToFront(EntityBase entity)
        {
            foreach (LabelContent content in this.Where(c => c.LabelEntities.Contains(entity)))
                content.PullEntityToFront(entity);
        }

        /// <summary>
        /// Moves the entity to the back of every label it stands on.
        /// </summary>
        public void DropToBack(EntityBase entity)
        {
            foreach (LabelContent content in this.Where(c => c.LabelEntities.Contains(entity)))
                content.DropEntityToBack(entity);
        }

        /// <summary>
        /// Removes the labels that hold no entity.
        /// </summary>
        public void RemoveEmptyContents()
        {
            foreach (LabelContent content in this.Where(c => c.LabelEntities.Count == 0).ToList())
                Remove(content);
        }

        protected override void InsertItem(int index, LabelContent item)
        {
            // Keeps the label number order whatever index the caller gives.
            int sortedIndex = 0;
            while (sortedIndex < Count && this[sortedIndex].LabelNumber < item.LabelNumber)
                sortedIndex++;

            base.InsertItem(sortedIndex, item);
        }

        /// <summary>
        /// Puts an empty label at the number; that label and the ones after it move one number up.
        /// </summary>
        public LabelContent InsertLabel(int labelNumber)
        {
            ShiftLabelNumbers(labelNumber, 1);
            return CreateLabelContent(labelNumber);
        }

        /// <summary>
        /// Takes the label with the number out; the labels after it move one number down.
        /// </summary>
        public void DeleteLabel(int labelNumber)
        {
            LabelContent content = Find(labelNumber);
            if (content != null)
                Remove(content);
            ShiftLabelNumbers(labelNumber + 1, -1);
        }

        private void ShiftLabelNumbers(int fromLabelNumber, int offset)
        {
            foreach (LabelContent content in this.Where(c => c.LabelNumber >= fromLabelNumber))
                content.LabelNumber += offset;
        }
    }
}

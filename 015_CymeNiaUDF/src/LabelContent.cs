namespace CymeNia.UDF
{
    /// <summary>
    /// One label of a region: its number and the entities that stand on it, back to front.
    /// </summary>
    public class LabelContent
    {
        public LabelContent(int labelNumber)
        {
            LabelNumber = labelNumber;
            LabelEntities = new ContentEntityCollection(this);
            LabelCopies = 1;
            RowCopies = 1;
        }

        /// <summary>
        /// Numbers start at 0 and follow the print order.
        /// </summary>
        public int LabelNumber { get; set; }

        /// <summary>
        /// Adding an entity here puts the label into the entity's contents; removing takes it out.
        /// </summary>
        public EntityCollection LabelEntities { get; }

        /// <summary>
        /// A length in ten-thousandths of an inch that replaces the part's label length for this label,
        /// or null.
        /// </summary>
        public int? OverrideLabelLength { get; set; }

        /// <summary>
        /// How many times the label is printed.
        /// </summary>
        public int LabelCopies { get; set; }

        /// <summary>
        /// How many times the label's row is printed.
        /// </summary>
        public int RowCopies { get; set; }

        /// <summary>
        /// Whether the label shows nothing: it holds no entity, or only zone containers whose lines
        /// are blank.
        /// </summary>
        public bool IsEmpty()
        {
            return LabelEntities.All(e => e is ZoneContainerEntity zone
                && zone.LabelEntities.All(line => line is RichTextEntity text && string.IsNullOrEmpty(text.Value?.Text)));
        }

        /// <summary>
        /// Whether the editor shows the label at present (a view is made for it).
        /// </summary>
        public bool HasVisual { get; set; }

        /// <summary>
        /// Moves the entity to the back of the label, where it is drawn first.
        /// </summary>
        public void DropEntityToBack(EntityBase entity)
        {
            if (LabelEntities.Contains(entity))
            {
                entity.ZOrder = LabelEntities.Where(e => e != entity).Select(e => e.ZOrder).DefaultIfEmpty(entity.ZOrder + 1).Min() - 1;
                LabelEntities.SetIndexToItem(0, entity);
            }
        }

        /// <summary>
        /// Moves the entity to the front of the label, where it is drawn last.
        /// </summary>
        public void PullEntityToFront(EntityBase entity)
        {
            if (LabelEntities.Contains(entity))
            {
                entity.ZOrder = LabelEntities.Where(e => e != entity).Select(e => e.ZOrder).DefaultIfEmpty(entity.ZOrder - 1).Max() + 1;
                LabelEntities.SetIndexToItem(LabelEntities.Count - 1, entity);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;

namespace PE.UDF.Extension_Methods
{
    /// <summary>
    /// Helpers for collection interfaces that lack a bulk add.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds items one at a time in enumeration order, so duplicates and nulls are handled by
        /// the target's own Add rules; a null range throws on enumeration.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> range)
        {
            foreach (T item in range)
            {
                collection.Add(item);
            }
        }
    }

    /// <summary>
    /// Extension methods for EntityBase.
    /// </summary>
    public static class EntityBaseExtensions
    {
        /// <summary>
        /// Returns true if the specified entity is a placeholder or pick list template entity with a non-empty default value,
        /// and no other entity sharing its template prototype is placed on a lower label number, false otherwise.
        /// <br />1. If the entity is of the type RichTextEntity and its text is empty, return false.
        /// <br />2. If the entity is of the type ImageEntity and it is empty, return false.
        /// <br />3. If any entity with the same template prototype has its first label number smaller than the first label
        /// number of the entity, return false.
        /// </summary>
        public static bool IsFirstPlaceholderPickListEntityWithNonEmptyDefaultValue(this EntityBase entityBase)
        {
            if (entityBase != null && entityBase.IsTemplateEntityWithDefaultValue() &&
                entityBase.IsPlaceholderOrHasPickList())
            {
                if (entityBase is RichTextEntity)
                {
                    RichTextEntity entity = entityBase as RichTextEntity;
                    if (string.IsNullOrEmpty(entity.Value.Text))
                        return false;
                }
                else if (entityBase is ImageEntity)
                {
                    ImageEntity imageEntity = entityBase as ImageEntity;
                    if (imageEntity.IsEmpty)
                        return false;
                }
                // Includes the entity itself, which can never be lower than its own first label
                // number, so it does not disqualify itself.
                List<EntityBase> allPlaceHolderAndPickListEntities = entityBase.ParentRegion.LabelEntities
                    .Where(e => e.TemplatePrototype == entityBase.TemplatePrototype)
                    .ToList();
                // Contents must be non-empty here; First throws on an entity placed on no label.
                // The lowest label number is used, e.g. contents on labels 3 and 1 give 1.
                int labelNumber = entityBase.Contents.OrderBy(lc => lc.LabelNumber).First().LabelNumber;

                foreach (EntityBase entity in allPlaceHolderAndPickListEntities)
                {
                    // Strictly lower only, so an entity sharing its lowest label number with
                    // another still counts as first.
                    if (entity.Contents.OrderBy(lc => lc.LabelNumber).First().LabelNumber < labelNumber)
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a DeletedEntity instance for the specified EntityBase, ParentRegion and label number (null means it is the 
        /// first one). The DeletedEntity instance contains the information that we use to revert entity addition or deletion,
        /// i.e. redo action.  Also we get the zoneId and lastLineOfOriginalText from the specified entity to construct the 
        /// DeletedEntity object.  For zone text entity, zoneId and lastLineOfOriginalText are necessary for redo action.
        /// </summary>
        public static DeletedEntity CreateDeletedEntity(this EntityBase entity, Region region = null, int? labelNumber = null, bool? deleteEmptyContentsOnRedo = null)
        {
            // Both stay null for entities outside a zone, which makes redo take the non-zoned path
            // in DeletedEntity.
            Guid? zoneId = null;
            int? lineOfOriginalText = null;

            RichTextEntity rte = entity as RichTextEntity;
            if (rte != null && rte.ParentZoneContainer != null)
            {
                zoneId = rte.ParentZoneContainer.ZoneId;
                // The last original line is kept only for wiremarked zones; a null value tells
                // redo not to restore wiremarking.
                lineOfOriginalText = rte.ParentZoneContainer.IsWiremarked
                                         ? rte.ParentZoneContainer.LineNumberOfLastOriginalText
                                         : (int?)null;
            }

            // Falls back to the first stored content's label number, then to 0 when the entity has
            // no contents.
            var labelNum = labelNumber ?? entity.Contents.FirstOrDefault()?.LabelNumber ?? 0;
            var deletedEntity = new DeletedEntity(entity, region ?? entity.ParentRegion, labelNum, zoneId,
                                                  lineOfOriginalText);
            // Leaves DeletedEntity's default of false unless the caller gives a value.
            if (deleteEmptyContentsOnRedo != null)
                deletedEntity.DeleteEmptyContentsOnRedo = deleteEmptyContentsOnRedo.Value;

            return deletedEntity;
        }

        /// <summary>
        /// Returns null for entities that are not data bound, and also when the design has no data
        /// scheme with that id.
        /// </summary>
        public static CymeNia.UDF.Databinding.IUdfDataAdapter GetAdapterIfDatabound(this EntityBase entity, Design design)
        {
            IDataBoundEntity dbEntity = entity as IDataBoundEntity;
            if (dbEntity != null)
            {
                var dataAdapter = design.GetDataScheme(dbEntity.DataSchemeId)?.DataAdapter;
                return dataAdapter;
            }
            return null;
        }
    }
}

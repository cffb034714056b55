/*
 * Marks label entities that hold more than one item in Contents as object-copy sources, adds a
 * clone of each source to every label content that lists an entity with the same ID, and then
 * passes the gathered sources to RemoveLabelEntites on every region. Two public entry points
 * follow the same flow. They differ in how the layout type is chosen and in the flag passed to
 * RemoveLabelEntites. Both leave a design untouched if it contains any ZoneContainerEntity.
 * Sources are gathered region by region into one shared list, so a later region's contents are
 * matched against sources found in earlier regions too.
 */
using CymeNia.UDF;
using System;
using System.Linq;
using System.Collections.Generic;
using PE.UDF.Extension_Methods;

namespace BelneNor.Helpers
{
    public static class UpdateObjectCopiesGraphicsMode
    {
        /// <summary>
        /// Throws NullReferenceException for a null design; isMultiColumn only affects the flag
        /// given to RemoveLabelEntites, which receives its negation.
        /// </summary>
        public static void ManipulateObjectCopiesEntitiesForBws(Design design, bool isMultiColumn)
        {
            if (design == null)
            {
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            // A single ZoneContainerEntity anywhere in the design makes the method return before
            // any stamping, cloning or removal happens.
            if (design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            // entitiesList and i live outside the region loop, so each pass stamps only the
            // entities it just added: if region A adds two sources, i runs 0 to 1; if region B
            // then adds one more, i starts at 2 and only that third entity is stamped.
            var entitiesList = new List<EntityWithDynamicProperties>();
            var i = 0;
            foreach (var region in design.Regions)
            {
                // Only entities with more than one item in Contents count as copy sources; the
                // rest of the region is left as it is.
                entitiesList.AddRange(region.LabelEntities.OfType<EntityWithDynamicProperties>().Where(x => x.Contents.Count() > 1));
                for (; i < entitiesList.Count; i++)
                {
                    // Each source gets its own newly generated GUID as its set id, so no two
                    // sources share one.
                    entitiesList[i].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    SetObjectCopiedLayoutType(entitiesList[i]);
                }

                foreach (var content in region.LabelContents)
                {
                    // Clones are collected here and appended only after the content's entities
                    // have been enumerated, so the collection being walked does not change during
                    // the loop.
                    var labels = new List<EntityBase>();

                    foreach (var entity in content.LabelEntities)
                    {
                        // only entities being copied
                        if (entitiesList.Any())
                        {
                            var dynamicEnt = entity as EntityWithDynamicProperties;
                            if (dynamicEnt != null)
                            {
                                // Matching is by ID against every source gathered so far,
                                // including those from earlier regions, and the first match wins.
                                var objectToBeCopied = entitiesList.FirstOrDefault(x => x.ID == dynamicEnt.ID);

                                if (objectToBeCopied != null)
                                {
                                    // we need to clone the entity again, otherwise when we add entity to the LabelEntities collection
                                    // it will call CheckForExistingDynamicPropertyKeys method with the same object.
                                    var entityWithDynamicProperty = new EntityWithDynamicProperties();
                                    entityWithDynamicProperty.SetProperty("ObjectCopiedSetIdKey", objectToBeCopied.GetStringProperty("ObjectCopiedSetIdKey"));
                                    entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", objectToBeCopied.GetStringProperty("ObjectCopyLayoutType"));
                                    entityWithDynamicProperty = (EntityWithDynamicProperties)(objectToBeCopied.Clone());
                                    labels.Add(entityWithDynamicProperty);
                                }
                            }
                        }
                    }

                    // Each clone is added both to this content and to the region's own entity
                    // list.
                    content.LabelEntities.AddRange(labels);
                    region.LabelEntities.AddRange(labels);
                }

                // remove the list of entities from all regions. below method will handle checks for clip boundary,etc.
                foreach (var regionToClean in design.Regions)
                {
                    // This runs once per region pass, over all regions, each time with the whole
                    // list gathered up to that point.
                    regionToClean.RemoveLabelEntites(entitiesList, !isMultiColumn);
                }
            }
        }

        /// <summary>
        /// Same flow as the method above. Every source is set to AdaptToElementWidth whatever its
        /// CopyToAllLabels value, that key is left in place, and removal always passes true.
        /// </summary>
        public static void ManipulateObjectCopiesEntitiesForLm6(Design design)
        {
            if (design == null)
            {
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            if (design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            var entitiesList = new List<EntityWithDynamicProperties>();
            var i = 0;
            foreach (var region in design.Regions)
            {
                entitiesList.AddRange(region.LabelEntities.OfType<EntityWithDynamicProperties>().Where(x => x.Contents.Count() > 1));
                for (; i < entitiesList.Count; i++)
                {
                    entitiesList[i].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    // No per-entity choice is made here, unlike the call to
                    // SetObjectCopiedLayoutType in the other method.
                    entitiesList[i].SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AdaptToElementWidth.ToString());
                }

                foreach (var content in region.LabelContents)
                {
                    var labels = new List<EntityBase>();

                    foreach (var entity in content.LabelEntities)
                    {
                        // only entities being copied
                        if (entitiesList.Any())
                        {
                            var dynamicEnt = entity as EntityWithDynamicProperties;
                            if (dynamicEnt != null)
                            {
                                var objectToBeCopied = entitiesList.FirstOrDefault(x => x.ID == dynamicEnt.ID);

                                if (objectToBeCopied != null)
                                {
                                    // we need to clone the entity again, otherwise when we add entity to the LabelEntities collection
                                    // it will call CheckForExistingDynamicPropertyKeys method with the same object.
                                    var entityWithDynamicProperty = new EntityWithDynamicProperties();
                                    entityWithDynamicProperty.SetProperty("ObjectCopiedSetIdKey", objectToBeCopied.GetStringProperty("ObjectCopiedSetIdKey"));
                                    entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AdaptToElementWidth.ToString());
                                    entityWithDynamicProperty = (EntityWithDynamicProperties)(objectToBeCopied.Clone());
                                    labels.Add(entityWithDynamicProperty);
                                }
                            }
                        }
                    }

                    content.LabelEntities.AddRange(labels);
                    region.LabelEntities.AddRange(labels);
                }

                // remove the list of entities from all regions. below method will handle checks for clip boundary,etc.
                foreach (var regionToClean in design.Regions)
                {
                    // The flag is fixed at true here, where the other method derives it from
                    // isMultiColumn.
                    regionToClean.RemoveLabelEntites(entitiesList, true);
                }
            }
        }

        /// <summary>
        /// If CopyToAllLabels property is present and is true, adapt individually. Otherwise, adapt to style element (default).
        /// </summary>
        /// <param name="entityWithDynamicProperty">The EntityWithDynamicProperties object.</param>
        private static void SetObjectCopiedLayoutType(EntityWithDynamicProperties entityWithDynamicProperty)
        {
            // The key is checked before GetBoolProperty is read. An entity with CopyToAllLabels
            // set to false, or without the key, falls through to AdaptToElementWidth.
            if (entityWithDynamicProperty.ContainsBooleanPropertyKey("CopyToAllLabels") &&
                entityWithDynamicProperty.GetBoolProperty("CopyToAllLabels"))
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.Decouple.ToString());
            }
            else
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AdaptToElementWidth.ToString());
            }

            // remove from the dictionary since this not required
            entityWithDynamicProperty.RemoveBoolProperty("CopyToAllLabels");
        }
    }
}

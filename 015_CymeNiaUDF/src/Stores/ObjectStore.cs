/*
 * Writes and reads three parts in a fixed order: image data keyed by hash, then each region's
 * entity records, then the data schemes. While a record is written, a container passes its
 * children to WriteChildEntity. They are queued and written right after it, each with its
 * container's ID, so a container's record comes before its children's. On read, each record is
 * built through EntityFactory, added to the context, and then placed at top level or into its
 * container, either at once or through a callback on the parent's ID. Both sides walk regions in
 * RegionStore.AllRegions order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Entities;

namespace CymeNia.UDF
{
    /// <summary>
    /// The entities of the design, the images they show and the data schemes they are bound to.
    /// Each region's entities are written as records, a container's record followed by the
    /// records of the entities inside it; a record holds the entity type, the ID of its container
    /// (empty at top level) and the entity's own data.
    /// </summary>
    public class ObjectStore : StoreBase
    {
        /// <summary>
        /// Pairs of child and container, queued while a record's Serialize runs. The queue is first
        /// in, first out, so the children of a nested container go to the back and each tree is
        /// written level by level.
        /// </summary>
        private readonly Queue<KeyValuePair<EntityBase, EntityBase>> _pendingChildren = new Queue<KeyValuePair<EntityBase, EntityBase>>();
        /// <summary>
        /// The entity whose Serialize is running; null between records.
        /// </summary>
        private EntityBase _entityBeingWritten;

        /// <summary>
        /// Called by a container while it is written: the entity is written after the container,
        /// as its child.
        /// </summary>
        internal void WriteChildEntity(EntityBase entity)
        {
            // Outside any record, the entity's own Parent is paired with it instead.
            _pendingChildren.Enqueue(new KeyValuePair<EntityBase, EntityBase>(entity, _entityBeingWritten ?? entity.Parent));
        }

        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            IList<Region> regions = RegionStore.AllRegions(design);

            // Only distinct, non-null hashes that have image data in the design are kept, so each
            // image is stored once.
            List<string> hashes = regions.SelectMany(r => r.LabelEntities.GetAllEntities())
                                         .OfType<IImageStorageReferences>()
                                         .SelectMany(e => e.GetHashes())
                                         .Where(h => h != null)
                                         .Distinct()
                                         .Where(h => design.GetImageData(h) != null)
                                         .ToList();
            writer.Write(hashes.Count);
            foreach (string hash in hashes)
            {
                writer.Write(hash);
                writer.Write(new MemoryStream(design.GetImageData(hash)));
            }

            foreach (Region region in regions)
            {
                foreach (EntityBase entity in region.LabelEntities)
                {
                    // Draining the queue after each top-level entity, including children queued by
                    // children, keeps every record of one tree ahead of the next top-level entity.
                    WriteRecord(writer, context, entity, null);
                    while (_pendingChildren.Count > 0)
                    {
                        KeyValuePair<EntityBase, EntityBase> child = _pendingChildren.Dequeue();
                        WriteRecord(writer, context, child.Key, child.Value);
                    }
                }
                // False ends the region's record list. Every record starts with true (see
                // WriteRecord), which matches the reader's while loop.
                writer.Write(false);
            }

            // The predicate accepts every scheme, so all of them are written.
            List<UdfDataScheme> schemes = design.GetDataSchemes(s => true).ToList();
            writer.Write(schemes.Count);
            foreach (UdfDataScheme scheme in schemes)
            {
                writer.Write(scheme.TypeId);
                scheme.Serialize(writer, context);
            }
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            int imageCount = reader.ReadInt32();
            for (int i = 0; i < imageCount; i++)
            {
                string hash = reader.ReadString();
                using (MemoryStream image = reader.ReadMemoryStream())
                {
                    // The stream is disposed once AddImage returns.
                    design.AddImage(hash, image);
                }
            }

            // This needs RegionStore to have built the regions already, in the same order as when
            // written.
            foreach (Region region in RegionStore.AllRegions(design))
            {
                while (reader.ReadBoolean())
                {
                    Guid typeId = reader.ReadGuid();
                    Guid parentId = reader.ReadGuid();
                    EntityBase entity = EntityFactory.GetLabelObject(typeId);
                    // No record length is stored, so a record of an unknown type cannot be skipped
                    // and the load stops.
                    if (entity == null)
                        throw new InvalidFileFormatException("unknown entity type " + typeId);

                    // ParentRegion is set before Initialize and Deserialize, so both run with the
                    // region known.
                    entity.ParentRegion = region;
                    entity.Initialize();
                    entity.Deserialize(reader, context);
                    // Adding the entity lets later records find it by ID as their container.
                    context.AddEntity(entity);

                    if (parentId == Guid.Empty)
                    {
                        region.LabelEntities.Add(entity);
                    }
                    else
                    {
                        // A container's record is written before its children's, so the parent is
                        // usually already in the context. The callback covers a parent not yet
                        // added.
                        EntityBase parent = context.GetEntity(parentId);
                        if (parent != null)
                            AttachToContainer(parent, entity);
                        else
                            context.RegisterCallback(parentId, p => AttachToContainer(p, entity));
                    }
                }
            }

            int schemeCount = reader.ReadInt32();
            for (int i = 0; i < schemeCount; i++)
            {
                var scheme = new UdfDataScheme(reader.ReadGuid());
                scheme.Deserialize(reader, context);
                design.AddDataScheme(scheme);
            }
        }

        private void WriteRecord(UdfBinaryWriter writer, UdfSerializationContext context, EntityBase entity, EntityBase parent)
        {
            writer.Write(true);
            writer.Write(entity.TypeId);
            // Guid.Empty marks a top-level entity; the reader tests for it.
            writer.Write(parent?.ID ?? Guid.Empty);

            // The previous value is restored in finally, so it comes back even when Serialize
            // throws.
            EntityBase previous = _entityBeingWritten;
            _entityBeingWritten = entity;
            try
            {
                entity.Serialize(writer, context);
            }
            finally
            {
                _entityBeingWritten = previous;
            }
        }

        private static void AttachToContainer(EntityBase parent, EntityBase entity)
        {
            // A zone has its entities appended, which keeps the stored order; its AddLabelEntity
            // would instead place text lines by LineNumber.
            if (parent is ZoneContainerEntity zone)
                zone.AppendEntityToEnd(entity);
            else if (parent is IEntityContainer container)
                container.AddLabelEntity(entity);
            else
                throw new InvalidFileFormatException("entity " + entity.ID + " refers to a parent that holds no entities");
        }
    }
}

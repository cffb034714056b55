using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// The labels of each region and, for each label, the IDs of the top-level entities standing
    /// on it in their order. The entities are read later by the object store; each one is put on
    /// its labels as soon as it is read.
    /// </summary>
    public class LabelStore : StoreBase
    {
        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            foreach (Region region in RegionStore.AllRegions(design))
            {
                writer.Write(region.LabelContents.LastPrintableLabelNbr);
                writer.Write(region.LabelContents.Count);
                foreach (LabelContent content in region.LabelContents)
                {
                    writer.Write(content.LabelNumber);
                    writer.Write(content.OverrideLabelLength.HasValue);
                    writer.Write(content.OverrideLabelLength ?? 0);
                    writer.Write(content.LabelCopies);
                    writer.Write(content.LabelEntities.Count);
                    foreach (EntityBase entity in content.LabelEntities)
                        writer.Write(entity.ID);
                }
            }
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            foreach (Region region in RegionStore.AllRegions(design))
            {
                region.LabelContents.LastPrintableLabelNbr = reader.ReadInt32();
                int contentCount = reader.ReadInt32();
                for (int i = 0; i < contentCount; i++)
                {
                    LabelContent content = region.LabelContents.CreateLabelContent(reader.ReadInt32());
                    bool hasOverrideLength = reader.ReadBoolean();
                    int overrideLength = reader.ReadInt32();
                    content.OverrideLabelLength = hasOverrideLength ? overrideLength : (int?)null;
                    content.LabelCopies = reader.ReadInt32();

                    int entityCount = reader.ReadInt32();
                    var placement = new Placement(content);
                    for (int e = 0; e < entityCount; e++)
                    {
                        Guid entityId = reader.ReadGuid();
                        placement.EntityIds.Add(entityId);
                        context.RegisterCallback(entityId, placement.Place);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the entities of one label in the stored order, whatever order they are read in.
        /// </summary>
        private class Placement
        {
            private readonly LabelContent _content;
            private readonly HashSet<Guid> _placed = new HashSet<Guid>();

            public Placement(LabelContent content)
            {
                _content = content;
            }

            public List<Guid> EntityIds { get; } = new List<Guid>();

            public void Place(EntityBase entity)
            {
                int slot = EntityIds.IndexOf(entity.ID);
                int index = EntityIds.Take(slot).Count(id => _placed.Contains(id));
                _content.LabelEntities.Insert(index, entity);
                _placed.Add(entity.ID);
            }
        }
    }
}

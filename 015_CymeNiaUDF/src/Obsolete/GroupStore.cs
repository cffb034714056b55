/*
 * Reads the old group block into RegionToGroupMap: a region count, then for each region its index
 * into the design's regions, its group count, and for each group its label number, member count
 * and member GUIDs. Region indexes are resolved against RegionStore.AllRegions(design), so the
 * regions must already be built when this store is read.
 */
using System;
using System.Collections.Generic;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// The groups of older files, region by region: for each group its label and the IDs of its
    /// members. After the regions are built, GroupHelper turns them into group entities.
    /// </summary>
    public class GroupStore : StoreBase
    {
        public GroupStore()
        {
            RegionToGroupMap = new Dictionary<Region, List<Group>>();
        }

        public Dictionary<Region, List<Group>> RegionToGroupMap { get; private set; }

        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            throw new NotSupportedException("Groups are written as group entities.");
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            IList<Region> regions = RegionStore.AllRegions(design);
            int regionCount = reader.ReadInt32();
            for (int r = 0; r < regionCount; r++)
            {
                int regionIndex = reader.ReadInt32();
                // An index outside the design's region list makes the file invalid, so reading
                // stops instead of attaching groups to no region.
                if (regionIndex < 0 || regionIndex >= regions.Count)
                    throw new InvalidFileFormatException("invalid group region");

                var groups = new List<Group>();
                int groupCount = reader.ReadInt32();
                for (int g = 0; g < groupCount; g++)
                {
                    var group = new Group { LabelNumber = reader.ReadInt32() };
                    int memberCount = reader.ReadInt32();
                    for (int m = 0; m < memberCount; m++)
                        group.EntityIds.Add(reader.ReadGuid());
                    groups.Add(group);
                }

                // If a region index repeats, its new list replaces the earlier one rather than
                // merging with it.
                RegionToGroupMap[regions[regionIndex]] = groups;
            }
        }
    }
}

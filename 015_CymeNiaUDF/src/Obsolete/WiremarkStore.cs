/*
 * Reads the old wiremark block into RegionToWiremarkInfoMap: a region count, then for each region
 * its index into the design's regions and a label count. Each label gives its label number and a
 * zone count, and each zone gives its GUID and then its last original text line number. Region
 * indexes are resolved against RegionStore.AllRegions(design), so the regions must already be
 * built.
 */
using System;
using System.Collections.Generic;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// The wiremark state of older files, region by region and label by label. After the regions
    /// are built, GroupHelper sets it on the zone containers.
    /// </summary>
    public class WiremarkStore : StoreBase
    {
        public WiremarkStore()
        {
            RegionToWiremarkInfoMap = new Dictionary<Region, Dictionary<int, WiremarkInfoCollection>>();
        }

        public Dictionary<Region, Dictionary<int, WiremarkInfoCollection>> RegionToWiremarkInfoMap { get; private set; }

        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            throw new NotSupportedException("Wiremarking is written with the zone containers.");
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            IList<Region> regions = RegionStore.AllRegions(design);
            int regionCount = reader.ReadInt32();
            for (int r = 0; r < regionCount; r++)
            {
                int regionIndex = reader.ReadInt32();
                // An out-of-range region index makes the file invalid rather than being skipped.
                if (regionIndex < 0 || regionIndex >= regions.Count)
                    throw new InvalidFileFormatException("invalid wiremark region");

                var labels = new Dictionary<int, WiremarkInfoCollection>();
                int labelCount = reader.ReadInt32();
                for (int l = 0; l < labelCount; l++)
                {
                    int labelNumber = reader.ReadInt32();
                    var infos = new WiremarkInfoCollection();
                    int zoneCount = reader.ReadInt32();
                    for (int z = 0; z < zoneCount; z++)
                        infos.Add(new WiremarkInfo { ZoneId = reader.ReadGuid(), LineNumberOfLastOriginalText = reader.ReadInt32() });
                    // For example, label 3 with a zone count of 2 stores two infos under key 3; a
                    // repeated label number replaces the earlier collection.
                    labels[labelNumber] = infos;
                }

                // If a region index repeats, its label map replaces the earlier one.
                RegionToWiremarkInfoMap[regions[regionIndex]] = labels;
            }
        }
    }
}

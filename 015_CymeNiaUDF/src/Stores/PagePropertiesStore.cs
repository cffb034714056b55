/*
 * Writes and then reads each region's page properties one after another in AllRegions order. No
 * count is stored, so the region list must be the same on both sides.
 */
namespace CymeNia.UDF
{
    /// <summary>
    /// The page layout of each region.
    /// </summary>
    public class PagePropertiesStore : StoreBase
    {
        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            foreach (Region region in RegionStore.AllRegions(design))
                region.PageProperties.Serialize(writer, context);
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            // The regions must already be built by RegionStore.
            foreach (Region region in RegionStore.AllRegions(design))
                region.PageProperties.Deserialize(reader, context);
        }
    }
}

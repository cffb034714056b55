/*
 * Writes both region counts first, then each region's size, colours and empty-label flag, design
 * regions before template regions. The reader creates the regions and splits them back into the
 * two lists by those counts.
 */
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// The sides of the design and of its template: size, colours and line mode setting. The
    /// other stores name a region by its place in this list, the design's regions first.
    /// </summary>
    public class RegionStore : StoreBase
    {
        /// <summary>
        /// Builds a new list on each call. The other stores use this index order to match regions
        /// between write and read.
        /// </summary>
        internal static IList<Region> AllRegions(Design design)
        {
            return design.Regions.Concat(design.TemplateRegions).ToList();
        }

        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            writer.Write(design.Regions.Count);
            writer.Write(design.TemplateRegions.Count);
            foreach (Region region in AllRegions(design))
            {
                writer.Write(region.Width);
                writer.Write(region.Height);
                writer.Write(region.ForeColor);
                writer.Write(region.BackColor);
                writer.Write(region.GenerateEmptyLabelContents);
            }
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            int regionCount = reader.ReadInt32();
            int templateRegionCount = reader.ReadInt32();
            // With 2 design regions and 1 template region, i = 0 and 1 go to Regions and i = 2
            // goes to TemplateRegions.
            for (int i = 0; i < regionCount + templateRegionCount; i++)
            {
                var region = new Region
                {
                    OwnerDesign = design,
                    Width = reader.ReadDouble(),
                    Height = reader.ReadDouble(),
                    ForeColor = reader.ReadColor(),
                    BackColor = reader.ReadColor(),
                    GenerateEmptyLabelContents = reader.ReadBoolean()
                };

                if (i < regionCount)
                    design.Regions.Add(region);
                else
                    design.TemplateRegions.Add(region);
            }
        }
    }
}

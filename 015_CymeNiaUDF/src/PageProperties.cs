/*
 * Holds the grid layout of labels on a page and stores it as nine fields in one fixed order: four
 * doubles, two ints, two doubles, then the orientation as an int. Clone gives a memberwise copy,
 * which is a full copy because every property is a number or an enum.
 */
namespace CymeNia.UDF
{
    /// <summary>
    /// How the labels of a region lie on the page: margins, size of one label and the gaps between
    /// labels in inches, and how many labels go across and down.
    /// </summary>
    public class PageProperties : IUdfSerializable
    {
        public PageProperties()
        {
            // Starting at one across and one down makes a new layout hold one label rather than
            // none.
            HorizontalQty = 1;
            VerticalQty = 1;
        }

        public double LeftMargin { get; set; }

        public double TopMargin { get; set; }

        public double SubLabelWidth { get; set; }

        public double SubLabelHeight { get; set; }

        public int HorizontalQty { get; set; }

        public int VerticalQty { get; set; }

        public double HorizontalGap { get; set; }

        public double VerticalGap { get; set; }

        public PageOrientation PageOrientation { get; set; }

        public int LabelsPerPage
        {
            // For example, 3 across and 4 down gives 12 labels per page.
            get { return HorizontalQty * VerticalQty; }
        }

        /// <summary>
        /// Labels side by side across the sheet.
        /// </summary>
        public int ColumnsPerSheet
        {
            get { return HorizontalQty; }
        }

        public PageProperties Clone()
        {
            return (PageProperties)MemberwiseClone();
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Fields must be read in exactly the order Serialize writes them, or every later field
            // is shifted.
            LeftMargin = reader.ReadDouble();
            TopMargin = reader.ReadDouble();
            SubLabelWidth = reader.ReadDouble();
            SubLabelHeight = reader.ReadDouble();
            HorizontalQty = reader.ReadInt32();
            VerticalQty = reader.ReadInt32();
            HorizontalGap = reader.ReadDouble();
            VerticalGap = reader.ReadDouble();
            PageOrientation = (PageOrientation)reader.ReadInt32();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(LeftMargin);
            writer.Write(TopMargin);
            writer.Write(SubLabelWidth);
            writer.Write(SubLabelHeight);
            writer.Write(HorizontalQty);
            writer.Write(VerticalQty);
            writer.Write(HorizontalGap);
            writer.Write(VerticalGap);
            // The orientation is written as an int to match the cast in Deserialize.
            writer.Write((int)PageOrientation);
        }
    }
}

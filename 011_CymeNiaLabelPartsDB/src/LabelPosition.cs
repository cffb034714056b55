namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// A rectangle on a part in ten-thousandths of an inch: offsetX and width run across the web,
    /// offsetY and height along it. <see cref="LabelPartInfo.AdjustLabelPosition"/> fits it into
    /// the part's printable area.
    /// </summary>
    public struct LabelPosition
    {
        public int offsetX;
        public int offsetY;
        public int width;
        public int height;
    }
}

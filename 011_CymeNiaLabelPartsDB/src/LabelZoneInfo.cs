using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// An area of a part (printable, or not), in ten-thousandths of an inch from the part's top
    /// left corner: OffsetX and Width run across the web, OffsetY and Height along it.
    /// </summary>
    public class LabelZoneInfo : ICloneable
    {
        private const string RecordId = "LZI-1";

        public LabelZoneInfo()
        {
            Name = string.Empty;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The Id of the part the zone belongs to.
        /// </summary>
        public Guid LabelPartId { get; set; }

        /// <summary>
        /// The part the zone belongs to; not saved, the part sets it when it loads its zones.
        /// </summary>
        public LabelPartInfo ParentLabelPart { get; set; }

        public ZoneType ZoneType { get; set; }

        public ZoneShape Shape { get; set; }

        /// <summary>
        /// The side of a two-sided part the zone lies on; 0 is the first side.
        /// </summary>
        public int LabelSide { get; set; }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Corner radius of a rounded rectangle zone.
        /// </summary>
        public int CornerRadius { get; set; }

        public void SaveToXml(XElement zonesElement)
        {
            zonesElement.Add(new XElement("Zone",
                new XAttribute("ID", Id.ToString("B")),
                new XElement("Name", Name ?? string.Empty),
                new XElement("ZoneType", ZoneType.ToString()),
                new XElement("Shape", Shape.ToString()),
                new XElement("LabelSide", LabelSide.ToString(CultureInfo.InvariantCulture)),
                new XElement("OffsetX", OffsetX.ToString(CultureInfo.InvariantCulture)),
                new XElement("OffsetY", OffsetY.ToString(CultureInfo.InvariantCulture)),
                new XElement("Width", Width.ToString(CultureInfo.InvariantCulture)),
                new XElement("Height", Height.ToString(CultureInfo.InvariantCulture)),
                new XElement("CornerRadius", CornerRadius.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Reads a Zone element written by SaveToXml; absent elements keep their current values.
        /// </summary>
        public void LoadFromXml(XElement zoneElement)
        {
            Id = XmlConvert.ToGuid(zoneElement.Attribute("ID").Value);

            XElement child = zoneElement.Element("Name");
            if (child != null) Name = child.Value;

            child = zoneElement.Element("ZoneType");
            if (child != null) ZoneType = (ZoneType)Enum.Parse(typeof(ZoneType), child.Value);

            child = zoneElement.Element("Shape");
            if (child != null) Shape = (ZoneShape)Enum.Parse(typeof(ZoneShape), child.Value);

            child = zoneElement.Element("LabelSide");
            if (child != null) LabelSide = XmlConvert.ToInt32(child.Value);

            child = zoneElement.Element("OffsetX");
            if (child != null) OffsetX = XmlConvert.ToInt32(child.Value);

            child = zoneElement.Element("OffsetY");
            if (child != null) OffsetY = XmlConvert.ToInt32(child.Value);

            child = zoneElement.Element("Width");
            if (child != null) Width = XmlConvert.ToInt32(child.Value);

            child = zoneElement.Element("Height");
            if (child != null) Height = XmlConvert.ToInt32(child.Value);

            child = zoneElement.Element("CornerRadius");
            if (child != null) CornerRadius = XmlConvert.ToInt32(child.Value);
        }

        /// <summary>
        /// Field order must match ReadOptimizedPartsDbRecords.
        /// </summary>
        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(RecordId);
            binaryWriter.Write(Id.ToByteArray());
            binaryWriter.Write(Name ?? string.Empty);
            binaryWriter.Write((int)ZoneType);
            binaryWriter.Write((int)Shape);
            binaryWriter.Write(LabelSide);
            binaryWriter.Write(OffsetX);
            binaryWriter.Write(OffsetY);
            binaryWriter.Write(Width);
            binaryWriter.Write(Height);
            binaryWriter.Write(CornerRadius);
        }

        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // The record id is read to advance the stream but is not checked.
            string recordId = binaryReader.ReadString();
            Id = new Guid(binaryReader.ReadBytes(16));
            Name = binaryReader.ReadString();
            ZoneType = (ZoneType)binaryReader.ReadInt32();
            Shape = (ZoneShape)binaryReader.ReadInt32();
            LabelSide = binaryReader.ReadInt32();
            OffsetX = binaryReader.ReadInt32();
            OffsetY = binaryReader.ReadInt32();
            Width = binaryReader.ReadInt32();
            Height = binaryReader.ReadInt32();
            CornerRadius = binaryReader.ReadInt32();
        }

        /// <summary>
        /// The copy keeps the parent part; a part that clones its zones sets the parent to itself.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

/*
 * Describes a part related to another by name and YNumber, with one tape colour and a map from
 * zone Guid to tape colour. In XML, colours are stored as braced Guids and come back as bare
 * TapeColor objects that carry only the Id. In the binary form, each colour is stored as a short
 * index from the GuidToIndexMapper and read back by indexing a TapeColor array. That array must
 * therefore be in the mapper's index order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CymeNia.Common;

namespace CymeNia.LabelPartsDB
{
    public class RelatedPart
    {
        public RelatedPart()
        {
            ZoneColors = new Dictionary<Guid, TapeColor>();
        }

        public RelatedPart(RelatedPart relatedPart)
        {
            if (null == relatedPart)
                throw new ArgumentNullException("relatedPart");

            this.PartName = relatedPart.PartName;
            this.YNumber = relatedPart.YNumber;
            this.Color = relatedPart.Color;
            // The dictionary is new, but its TapeColor values and Color are the same instances as
            // in the source.
            this.ZoneColors = new Dictionary<Guid, TapeColor>(relatedPart.ZoneColors);
        }

        public string PartName { get; set; }
        public string YNumber { get; set; }
        public TapeColor Color { get; set; }
        public IDictionary<Guid, TapeColor> ZoneColors { get; }

        public void SaveToXml(XElement parentNode)
        {
            XElement partElement = new XElement("RelatedPart",
                new XAttribute("PartName", this.PartName),
                new XAttribute("YNumber", this.YNumber));

            // With no colour or an empty Guid the attribute is left out, and LoadFromXml then sets
            // Color to a TapeColor whose Id is Guid.Empty.
            if (Color != null && Color.Id != Guid.Empty)
            {
                XAttribute colorAttribute = new XAttribute("Color", Color.Id.ToString("B"));
                partElement.Add(colorAttribute);
            }

            if (ZoneColors.Any())
            {
                XElement zoneColorsElement = new XElement("ZoneColors");
                foreach (var zoneColorPair in ZoneColors)
                {
                    Guid zoneId = zoneColorPair.Key;
                    TapeColor color = zoneColorPair.Value;

                    // Zones with a null colour are left out of the XML.
                    if (color == null)
                        continue;

                    XElement zoneColorElement = new XElement("ZoneColor",
                        new XAttribute("ZoneId", zoneId.ToString("B")),
                        new XAttribute("Color", color.Id.ToString("B")));

                    zoneColorsElement.Add(zoneColorElement);
                }
                partElement.Add(zoneColorsElement);
            }

            parentNode.Add(partElement);
        }

        internal void WriteOptimizedPartsDbRecords(BinaryWriter writer, GuidToIndexMapper tapeColorMapper)
        {
            // Write the strings first
            writer.Write(PartName);
            writer.Write(YNumber);

            // Write the single color as an index into the tape color table
            short colorIndex = (short)((Color != null) ? tapeColorMapper.MapToShortIndex(Color.Id) : -1);
            writer.Write(colorIndex);

            // Write the number of zone colors as a short
            writer.Write((short)ZoneColors.Count);
            // Each zone is written as its 16 Guid bytes followed by its colour index, matching the
            // pairs ReadOptimizedPartsDbRecords reads.
            foreach (var pair in ZoneColors)
            {
                writer.Write(pair.Key.ToByteArray());
                writer.Write(tapeColorMapper.MapToShortIndex(pair.Value.Id));
            }
        }

        public void LoadFromXml(XElement node)
        {
            PartName = node.Attribute("PartName").Value.ToString(CultureInfo.InvariantCulture);
            YNumber = node.Attribute("YNumber").Value.ToString(CultureInfo.InvariantCulture);

            var colorattr = node.Attribute("Color");
            Guid colorId = (colorattr != null) ? Guid.Parse(colorattr.Value) : Guid.Empty;
            // Color is always replaced, even when the attribute is missing.
            Color = new TapeColor() { Id = colorId };
            var zonesNode = node.Element("ZoneColors");
            // Without a ZoneColors element the method returns before clearing, so zone entries
            // already in the dictionary stay.
            if (zonesNode == null)
                return;
            ZoneColors.Clear();
            foreach (var zoneColorElement in zonesNode.Elements("ZoneColor"))
            {
                Guid zoneId = Guid.Parse(zoneColorElement.Attribute("ZoneId").Value);
                Guid zoneColorId = Guid.Parse(zoneColorElement.Attribute("Color").Value);
                ZoneColors[zoneId] = new TapeColor() { Id = zoneColorId };
            }
        }

        internal void ReadOptimizedPartsDbRecords(BinaryReader reader, TapeColor[] tapeColors)
        {
            PartName = reader.ReadString();
            YNumber = reader.ReadString();

            short index = reader.ReadInt16();
            if (index != -1)
                Color = tapeColors[index];
            ZoneColors.Clear();

            short zoneColorsCount = reader.ReadInt16();
            if (zoneColorsCount == 0)
                return;

            for (int i = 0; i < zoneColorsCount; ++i)
            {
                Guid zoneColorGuid = new Guid(reader.ReadBytes(16));
                index = reader.ReadInt16();
                // Zones stored with index -1 are skipped, so the dictionary can end up with fewer
                // entries than the count read.
                if (index != -1)
                    ZoneColors.Add(zoneColorGuid, tapeColors[index]);
            }
        }
    }
}

/*
 * Holds one printer type: its id, its name and the ribbon and tape colours it supports. The same
 * data is saved and loaded in two forms. SaveToXml builds an XML element and LoadFromXml reads it
 * back. WriteOptimizedPartsDbRecords writes a binary record and ReadOptimizedPartsDbRecords reads
 * it back, in the same field order. Loading from XML looks each colour up in the PartsDatabase by
 * Guid, while the binary reader builds new colour objects. The copy constructor and Clone both
 * give the copy its own colour objects.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace CymeNia.LabelPartsDB
{
    public class PrinterTypeInfo : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Marker string written at the start of every binary record; ReadOptimizedPartsDbRecords
        /// reads it back but does not compare it.
        /// </summary>
        private const string RecordId = "PTI-1";
        private Guid m_id;
        private string m_name;
        private Collection<TapeColor> m_tapeColors;
        private Collection<RibbonColor> m_ribbonColors;

        /// <summary>
        /// Setting Id or Name raises PropertyChanged; the constructors and
        /// ReadOptimizedPartsDbRecords assign the fields directly and raise nothing.
        /// </summary>
        public Guid Id
        {
            get { return m_id; }
            set { m_id = value; OnPropertyChanged("Id"); }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; OnPropertyChanged("Name"); }
        }

        public Collection<TapeColor> TapeColors
        {
            get
            {
                // The list is created on first access, so TapeColors never returns null and
                // callers can add to it at once; RibbonColors works the same way.
                if (m_tapeColors == null)
                    m_tapeColors = new Collection<TapeColor>();

                return m_tapeColors;
            }
        }

        public Collection<RibbonColor> RibbonColors
        {
            get
            {
                if (m_ribbonColors == null)
                    m_ribbonColors = new Collection<RibbonColor>();
                return m_ribbonColors;
            }
        }

        public PrinterTypeInfo() : this(Guid.Empty, string.Empty) { }
        
        public PrinterTypeInfo(Guid id, string name)
        {
            m_id = id;
            m_name = name;
        }

        /// <summary>
        /// Copies the id and name, then copies each colour through its copy constructor so the two
        /// objects share no colour instances; the null checks below always pass because the getters
        /// create empty lists.
        /// </summary>
        public PrinterTypeInfo(PrinterTypeInfo info)
        {
            if (null == info)
                throw new ArgumentNullException("info");

            m_id = info.Id;
            m_name = info.Name;

            if (info.RibbonColors != null)
            {
                foreach (RibbonColor color in info.RibbonColors)
                    RibbonColors.Add(new RibbonColor(color));
            }

            if (info.TapeColors != null)
            {
                foreach (TapeColor color in info.TapeColors)
                    TapeColors.Add(new TapeColor(color));
            }
        }

        /// <summary>
        /// Colour element names come from the colour's Name, encoded as a valid XML name.
        /// </summary>
        public void SaveToXml(XElement printerTypesElement)
        {
            XElement printerTypeElement = new XElement("PrinterType",
                new XAttribute("ID", Id.ToString("B")),
                new XElement("Name", Name));

            XElement printerRibbonsElement = new XElement("PrinterRibbonColors");
            printerTypeElement.Add(printerRibbonsElement);

            foreach (var rc in RibbonColors)
            {
                // Each colour becomes an element named after its Name, encoded so that a name such
                // as "Light Blue" becomes the valid element name "Light_x0020_Blue", and holding
                // the colour's braced Guid; LoadFromXml reads only the Guid text, not the element
                // name.
                printerRibbonsElement.Add(new XElement(XmlConvert.EncodeLocalName(rc.Name), rc.Id.ToString("B")));
            }

            XElement printerTapesElement = new XElement("PrinterTapeColors");
            printerTypeElement.Add(printerTapesElement);

            foreach (var tc in TapeColors)
            {
                printerTapesElement.Add(new XElement(XmlConvert.EncodeLocalName(tc.Name), tc.Id.ToString("B")));
            }

            printerTypesElement.Add(printerTypeElement);
        }

        /// <summary>
        /// Layout: marker string, 16 id bytes, name string, Int32 ribbon count, each ribbon's own
        /// record, Int32 tape count, each tape's own record; ReadOptimizedPartsDbRecords reads in
        /// this exact order, so a change on one side needs the same change on the other.
        /// </summary>
        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            // Write a marker for easy debugging
            binaryWriter.Write(RecordId);

            // Write the ID
            binaryWriter.Write(Id.ToByteArray());

            // Write the Name
            binaryWriter.Write(Name);

            // Write the number of ribbon colors
            binaryWriter.Write(RibbonColors.Count);

            foreach (RibbonColor ribbonColor in RibbonColors)
            {
                ribbonColor.WriteOptimizedPartsDbRecords(binaryWriter);
            }

            // Write the number of tape colors
            binaryWriter.Write(TapeColors.Count);

            foreach (TapeColor tapeColor in TapeColors)
            {
                tapeColor.WriteOptimizedPartsDbRecords(binaryWriter);
            }
        }

        /// <summary>
        /// Adds to the existing colour lists without clearing them, so loading twice into one
        /// object doubles them; each colour is the object the database returns for the Guid in the
        /// element text.
        /// </summary>
        public void LoadFromXml(PartsDatabase database, XElement printerTypeElement)
        {
            Id = XmlConvert.ToGuid(printerTypeElement.Attribute("ID").Value);
            Name = printerTypeElement.Element("Name").Value;

            XElement printerRibbonsElement = printerTypeElement.Element("PrinterRibbonColors");
            if (printerRibbonsElement != null)
            {
                foreach (XElement printerRibbonElement in printerRibbonsElement.Elements())
                {
                    RibbonColors.Add(
                        database.GetRibbonColorById(
                        XmlConvert.ToGuid(printerRibbonElement.Value)));
                }
            }

            XElement printerTapesElement = printerTypeElement.Element("PrinterTapeColors");
            if (printerTapesElement != null)
            {
                foreach (XElement printerTapeElement in printerTapesElement.Elements())
                {
                    // Tape entries are read from an ID attribute when present, otherwise from the
                    // element text that SaveToXml writes.
                    string tapeId = printerTapeElement.Attribute("ID") != null
                        ? printerTapeElement.Attribute("ID").Value
                        : printerTapeElement.Value;
                    TapeColors.Add(
                        database.GetTapeColorById(
                        XmlConvert.ToGuid(tapeId)));
                }
            }
        }

        /// <summary>
        /// Appends to the colour lists rather than replacing them; once a read gets out of step
        /// with the writer's layout, every field after it is misread.
        /// </summary>
        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // Read the marker
            string marker = binaryReader.ReadString();

            // Read the ID
            m_id = new Guid(binaryReader.ReadBytes(16));

            // Read the Name
            m_name = binaryReader.ReadString();

            // Read the number of ribbon colors
            int ribbonColorCount = binaryReader.ReadInt32();
            for (int index = 0; index < ribbonColorCount; index++)
            {
                // Each colour reads its own record from the stream, so its reader must consume
                // exactly what its writer wrote.
                RibbonColor ribbonColor = new RibbonColor();
                ribbonColor.ReadOptimizedPartsDbRecords(binaryReader);
                RibbonColors.Add(ribbonColor);
            }

            // Read the number of tape colors
            int tapeColorCount = binaryReader.ReadInt32();
            for (int index = 0; index < tapeColorCount; index++)
            {
                TapeColor tapeColor = new TapeColor();
                tapeColor.ReadOptimizedPartsDbRecords(binaryReader);
                TapeColors.Add(tapeColor);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region ICloneable Members

        /// <summary>
        /// Checks the backing fields rather than the properties, so cloning does not create empty
        /// lists on the source; the clone's setters raise PropertyChanged, but a new object has no
        /// subscribers yet.
        /// </summary>
        public object Clone()
        {
            PrinterTypeInfo clone = new PrinterTypeInfo();
            clone.Id = this.Id;
            if (this.Name != null)
                clone.Name = new string(this.Name.ToCharArray());
            if (m_ribbonColors != null)
            {
                foreach (RibbonColor colorInfo in m_ribbonColors)
                    clone.RibbonColors.Add((RibbonColor)colorInfo.Clone());
            }
            if (m_tapeColors != null)
            {
                foreach (TapeColor colorInfo in m_tapeColors)
                    clone.TapeColors.Add((TapeColor)colorInfo.Clone());
            }
            return clone;
        }

        #endregion
    }
}

/*
 * Keeps an in-memory label parts catalogue of tape colours, ribbon colours, printer types, label
 * families and parts. Load fills it from an XDocument and ReadOptimizedPartsDbRecords from a
 * compact binary stream; SaveToStream writes it back as XML and WriteOptimizedPartsDbRecords as
 * binary. Both readers clear the collections first and fill parts last, after the colours, printer
 * types and families they load against. Lookups search the loaded collections, and the name and Y
 * number lookups scan the XML itself when parts were not loaded. PrinterAdjustment holds size,
 * margin, gap and sensor settings tagged with a driver name, with matching XML and binary forms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CymeNia.Common.PartsDb;
using CymeNia.UDF;

namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// The five collections are returned as live Collection objects, so callers can add or remove
    /// items directly. Lookups and writers see such changes, and both caches check Parts.Contains
    /// before reusing a hit.
    /// </summary>
    public class PartsDatabase : ICloneable
    {

        #region Fields

        /// <summary>
        /// _lastYNumber and _lastLabelPartInfo hold the last successful Y number lookup; a null
        /// _lastYNumber means the cache is empty.
        /// </summary>
        private string _lastYNumber;
        private LabelPartInfo _lastLabelPartInfo;
        /// <summary>
        /// _lastById and _lastLabelPartInfoById hold the last successful id lookup; Guid.Empty with
        /// a null part is the empty state set by ClearData.
        /// </summary>
        private Guid _lastById;
        private LabelPartInfo _lastLabelPartInfoById;
        private Collection<LabelPartInfo> m_parts = new Collection<LabelPartInfo>();
        private Collection<PrinterTypeInfo> m_printerTypes = new Collection<PrinterTypeInfo>();
        private Collection<LabelFamilyInfo> m_families = new Collection<LabelFamilyInfo>();
        private Collection<TapeColor> m_tapeColors = new Collection<TapeColor>();
        private Collection<RibbonColor> m_ribbonColors = new Collection<RibbonColor>();
        /// <summary>
        /// Written right after the signature at the head of the binary stream, and read back in the
        /// same position by ReadOptimizedPartsDbRecords.
        /// </summary>
        public const string RecordId = "PD-1";
        // never update this signature as it will invalidate all other versions of software using it
        private const string _optimizedPartsDbSignature = "Syranex-PartsDb-Optimized-01.01-================================";
        #endregion Fields

        #region Constructors

        /// <summary>
        /// creates a PartsDatabase object instance which contains all sorts of info for parts, printers, colors, and families.
        /// </summary>
        /// <param name="xmlDoc">The XML document holding the parts data. This allows the contents of the db to be 
        /// viewed in memory without updating the physical file</param>
        public PartsDatabase(XDocument xmlDoc)
        {
            // The document is kept as given. Load and the fallback lookups read it, but
            // SaveToStream builds a new document instead of updating this one.
            XmlDocument = xmlDoc;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the XML document.
        /// </summary>
        /// <value>The XML document.</value>
        public XDocument XmlDocument { get; }

        /// <summary>
        /// Gets the tape colors.
        /// </summary>
        /// <value>The tape colors.</value>
        public Collection<TapeColor> TapeColors
        {
            get { return m_tapeColors; }
        }

        /// <summary>
        /// Gets the ribbon colors.
        /// </summary>
        /// <value>The ribbon colors.</value>
        public Collection<RibbonColor> RibbonColors
        {
            get { return m_ribbonColors; }
        }

        /// <summary>
        /// Gets the parts.
        /// </summary>
        /// <value>The parts.</value>
        public Collection<LabelPartInfo> Parts
        {
            get { return m_parts; }
        }

        /// <summary>
        /// Gets the printer types.
        /// </summary>
        /// <value>The printer types.</value>
        public Collection<PrinterTypeInfo> PrinterTypes
        {
            get { return m_printerTypes; }
        }

        /// <summary>
        /// Gets the label families.
        /// </summary>
        /// <value>The families.</value>
        public Collection<LabelFamilyInfo> Families
        {
            get { return m_families; }
        }

        /// <summary>
        /// Set true by Load with loadParts and by the binary reader, and left unchanged by
        /// ClearData. It decides whether the name and Y number lookups use Parts or the XML.
        /// </summary>
        public bool IsPartsFileLoaded { get; private set; }
        #endregion Properties

        #region Methods
        #region Public

        /// <summary>
        /// Loads all informaton within the XmlDocument
        /// </summary>
        public void Load(bool loadParts = true)
        {
            // Clearing first makes a second Load replace the data rather than append to it, and it
            // also empties both lookup caches.
            ClearData();
            // Throws InvalidDataException when the document has no root or its FileSchemaVersion
            // is not 1.0. This runs after clearing, so a rejected document leaves the database
            // empty.
            ValidateFileStructure(XmlDocument);

            // Element on the document returns the root only when it is named PartsDatabase. With
            // any other root name, Load returns here with everything cleared and IsPartsFileLoaded
            // unchanged.
            XElement rootNode = XmlDocument.Element("PartsDatabase");
            if (rootNode == null)
            {
                // should never happen
                return;
            }

            IEnumerable<XElement> items;

            // Each section is optional: a missing container element leaves that collection empty.
            XElement medias = rootNode.Element("TapeColors");
            if (medias != null)
            {
                items = medias.Elements("TapeColorType");
                foreach (XElement item in items)
                {
                    var tapeColor = new TapeColor();
                    tapeColor.LoadFromXml(item);
                    TapeColors.Add(tapeColor);
                }
            }

            medias = rootNode.Element("RibbonColors");
            if (medias != null)
            {
                items = medias.Elements("RibbonColorType");
                foreach (XElement item in items)
                {
                    var ribbonColor = new RibbonColor();
                    ribbonColor.LoadFromXml(item);
                    RibbonColors.Add(ribbonColor);
                }
            }

            // Printer types and families are passed this database while they load, and the colours
            // are already in place by then.
            XElement printerTypes = rootNode.Element("PrinterTypes");
            if (printerTypes != null)
            {
                items = printerTypes.Elements("PrinterType");
                foreach (XElement xPrinterType in items)
                {
                    var printerType = new PrinterTypeInfo();
                    printerType.LoadFromXml(this, xPrinterType);

                    PrinterTypes.Add(printerType);
                }
            }

            XElement families = rootNode.Element("Families");
            if (families != null)
            {
                items = families.Elements("PartFamily");
                foreach (XElement xFamily in items)
                {
                    var family = new LabelFamilyInfo();

                    family.LoadFromXml(this, xFamily);
                    Families.Add(family);
                }
            }

            // Parts come last so that colours, printer types and families are present when each
            // part loads against this database. With loadParts false, Parts stays empty and the
            // name and Y number lookups read the XML instead.
            if (loadParts)
            {
                LoadParts();
                IsPartsFileLoaded = true;
            }
        }

        private void LoadParts()
        {
            // Unlike the other sections, this expects a Parts element under the PartsDatabase
            // root. Each Part child becomes one LabelPartInfo, in document order.
            var parts = XmlDocument.Element("PartsDatabase").Element("Parts").Elements("Part").ToList();

            foreach (var thePart in parts)
            {
                var partInfo = new LabelPartInfo();
                partInfo.LoadFromXml(this, thePart);

                Parts.Add(partInfo);
            }
        }

        private static void ValidateFileStructure(XDocument xmlDoc)
        {
            if (xmlDoc.Root == null)
            {
                throw new InvalidDataException("Invalid file format.");
            }

            string partsFileVersion = xmlDoc.Root.Attribute("FileSchemaVersion").Value;
            // The comparison ignores case but allows no other variation: 1.0 passes, while 1.00 or
            // 1.1 is rejected.
            var knownVersion = partsFileVersion.Equals("1.0", StringComparison.OrdinalIgnoreCase);
            if (!knownVersion)
            {
                throw new InvalidDataException("Unsupported file format.");
            }
        }

        /// <summary>
        /// Saves the label parts database to a Stream.
        /// </summary>
        /// <param name="saveStream">The stream to which the PartsDatabase xml data will be saved.</param>
        public void SaveToStream(Stream saveStream)
        {
            if(saveStream == null) throw new ArgumentNullException("null stream in parts database");

            // create the basic xml structure
            var doc = new XDocument(
                new XDocument(
                    new XDeclaration("1.0", "UTF-8", null)));

            // The root carries FileSchemaVersion 1.0, so the saved output passes
            // ValidateFileStructure when it is loaded again.
            XElement rootNode = new XElement("PartsDatabase", new XAttribute("FileSchemaVersion", "1.0"));
            doc.Add(rootNode);

            // Sections are written in a different order from the one Load reads them in, but Load
            // finds each one by element name, so order does not matter. Every container element is
            // written even when its collection is empty.
            XElement partSubNode = new XElement("PrinterTypes");
            rootNode.Add(partSubNode);
            foreach (PrinterTypeInfo item in (PrinterTypes))
            {
                item.SaveToXml(partSubNode);
            }

            partSubNode = new XElement("Families");
            rootNode.Add(partSubNode);
            foreach (LabelFamilyInfo item in (Families))
            {
                item.SaveToXml(partSubNode);
            }

            partSubNode = new XElement("Parts");
            rootNode.Add(partSubNode);
            foreach (LabelPartInfo item in (Parts))
            {
                item.SaveToXml(partSubNode);
            }

            partSubNode = new XElement("TapeColors");
            rootNode.Add(partSubNode);
            foreach (TapeColor item in (TapeColors))
            {
                item.SaveToXml(partSubNode);
            }

            partSubNode = new XElement("RibbonColors");
            rootNode.Add(partSubNode);
            foreach (RibbonColor item in (RibbonColors))
            {
                item.SaveToXml(partSubNode);
            }

            // The stream must be seekable. Writing starts at position 0, and the position is set
            // back to 0 afterwards so the caller can read the XML straight away.
            saveStream.Position = 0;
            doc.Save(saveStream);
            saveStream.Position = 0;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>PartsDatabase</returns>
        public object Clone()
        {
            // The clone shares XmlDocument with this instance and starts with IsPartsFileLoaded
            // false and empty caches.
            PartsDatabase parts = new PartsDatabase(XmlDocument);

            // Overload resolution sends Parts to the LabelPartInfo overload, which clones each
            // part. The other four collections use the generic overload, so their items are the
            // same objects in both databases.
            CloneCollection(Parts, ref parts.m_parts);
            CloneCollection(PrinterTypes, ref parts.m_printerTypes);
            CloneCollection(Families, ref parts.m_families);
            CloneCollection(TapeColors, ref parts.m_tapeColors);
            CloneCollection(RibbonColors, ref parts.m_ribbonColors);

            return parts;
        }


        /// <summary>
        /// Appends each item reference to dest in source order; dest keeps whatever it already
        /// held.
        /// </summary>
        private static void CloneCollection<T>(Collection<T> source, ref Collection<T> dest)
        {
            for (int i = 0; i < source.Count; i++)
            {
                dest.Add(source[i]);
            }
        }

        /// <summary>
        /// Chosen over the generic version for part collections, so edits to a cloned part do not
        /// reach the source database.
        /// </summary>
        private static void CloneCollection(Collection<LabelPartInfo> source, ref Collection<LabelPartInfo> dest)
        {
            for (int i = 0; i < source.Count; i++)
            {
                dest.Add(source[i].Clone());
            }
        }

        /// <summary>
        /// Gets the label part info by part name from parts XML stored in memory.
        /// </summary>
        /// <param name="partName">Name of the part.</param>
        /// <param name="ignoreXmlDocumentIfPartsAlreadyLoaded">Only ignores the XML document data in memory and uses the already loaded Part data if present.</param>
        /// <returns>LabelPartInfo</returns>
        public LabelPartInfo GetLabelPartByName(string partName, bool ignoreXmlDocumentIfPartsAlreadyLoaded = true)
        {
            LabelPartInfo partInfo = null;

            // Loaded path: matches the part's own Name, or the PartName of any of its related
            // parts, ignoring case. It returns the instance held in Parts, taking the first in
            // collection order.
            if (IsPartsFileLoaded && ignoreXmlDocumentIfPartsAlreadyLoaded)
            {
                partInfo = Parts.FirstOrDefault(p => string.Compare(partName, p.Name, StringComparison.OrdinalIgnoreCase) == 0||p.RelatedParts.Any(rp=>string.Compare(partName,rp.PartName,StringComparison.OrdinalIgnoreCase)==0));
            }
            else
            {
                // XML path: only the Name element of each Part is compared, not related part
                // names. The result is a newly built LabelPartInfo rather than an entry of Parts,
                // so each call returns a different object.
                foreach (XElement part in XmlDocument.Descendants("Part").
                    Where(part => string.Compare(part.Element("Name").Value, partName, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    partInfo = new LabelPartInfo();
                    partInfo.LoadFromXml(this, part);
                    break;
                }
            }

            return partInfo;
        }

        /// <summary>
        /// Gets the label part info by YNumber from parts XML stored in memory.
        /// </summary>
        /// <param name="yNumber">The Y number.</param>
        /// <param name="ignoreXmlDocumentIfPartsAlreadyLoaded">Only ignores the XML document data in memory and uses the already loaded Part data if present.</param>
        /// <returns>LabelPartInfo</returns>
        public LabelPartInfo GetLabelPartByYNumber(string yNumber, bool ignoreXmlDocumentIfPartsAlreadyLoaded = true)
        {
            LabelPartInfo partInfo = null;

            if (IsPartsFileLoaded && ignoreXmlDocumentIfPartsAlreadyLoaded)
            {
                // One-entry cache: a repeat lookup with the same Y number (case-insensitive)
                // returns the previous result without scanning. It is filled only on a hit, so
                // misses are never cached. It is reset by ClearData, and so by Load and the
                // optimized reader, and a cached part since removed from Parts is looked up again.
                if (_lastYNumber != null)
                {
                    if (string.Compare(_lastYNumber, yNumber, StringComparison.OrdinalIgnoreCase) == 0 && Parts.Contains(_lastLabelPartInfo))
                    {
                        return _lastLabelPartInfo;
                    }
                }

                // Selects parts that have a related part with this Y number. When more than one
                // does, the first whose PrinterTypes holds the M610 entry wins; otherwise the
                // first match is used. For example, if parts A and B both list the Y number and
                // only B supports M610, B is returned and cached.
                LabelPartInfo p210Part = null;
                // The query is deferred, so it is evaluated again by Count and by each
                // FirstOrDefault below.
                var parts = Parts.Where(item => item.RelatedParts.Any(relatedPart => String.Compare(relatedPart.YNumber, yNumber, StringComparison.OrdinalIgnoreCase) == 0));
                if(parts.Count()>1)
                {
                    // The preferred printer type is resolved by name through
                    // GetPrinterTypeInfoByName each time this branch runs, so the same name-to-key
                    // mapping applies.
                    p210Part = parts.FirstOrDefault(p => p.PrinterTypes.Contains(GetPrinterTypeInfoByName("M610")));
                }

                if (p210Part == null)
                {
                    p210Part = parts.FirstOrDefault();
                }

                if (p210Part != null)
                {
                    partInfo = p210Part;
                    _lastYNumber = yNumber;
                    _lastLabelPartInfo = p210Part;
                }
            }
            else
            {
                // XML path: builds a new LabelPartInfo for the first Part in document order that
                // has a RelatedPart whose YNumber attribute matches, ignoring case. The M610
                // preference and the cache apply only to the loaded path.
                foreach (XElement part in XmlDocument.Descendants("Part"))
                {
                    XElement relatedParts = part.Element("RelatedParts");
                    if (relatedParts != null && relatedParts.Descendants("RelatedPart").Any(relatedPart => String.Compare(relatedPart.Attribute("YNumber").Value, yNumber, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        partInfo = new LabelPartInfo();
                        partInfo.LoadFromXml(this, part);
                        break;
                    }
                }
            }

            return partInfo;
        }

        /// <summary>
        /// Gets the label part info by part id from parts XML stored in memory.
        /// </summary>
        /// <param name="id">The id of the part.</param>
        /// <returns>LabelPartInfo</returns>
        /// <remarks>Part is only searchable if the XML has been loaded with loadParts = true. </remarks>
        public LabelPartInfo GetLabelPartById(Guid id)
        {
            LabelPartInfo partInfo = null;

            // One-entry cache keyed by id. Before any hit _lastById is Guid.Empty, so a lookup for
            // Guid.Empty returns null without scanning. Like the Y number cache it is reset by
            // ClearData, and a cached part since removed from Parts is looked up again.
            if (_lastById == id && (_lastLabelPartInfoById == null || Parts.Contains(_lastLabelPartInfoById))) return _lastLabelPartInfoById;

            // Scans Parts only, whatever IsPartsFileLoaded says, so with parts unloaded every id
            // misses and nothing is cached.
            foreach (LabelPartInfo part in Parts.Where(item => item.Id == id))
            {
                partInfo = part;
                _lastById = id;
                _lastLabelPartInfoById = part;
                break;
            }

            return partInfo;
        }

        /// <summary>
        /// Gets all label parts from parts XML stored in memory that work with this printer.
        /// </summary>
        /// <param name="id">The id of the printer.</param>
        /// <returns>IEnumerable&lt;LabelPartInfo&gt;</returns>
        public IEnumerable<LabelPartInfo> GetLabelPartsByPrinterId(Guid id)
        {
            // Collects into a new collection, giving the caller a snapshot that later changes to
            // Parts do not affect. It is empty when no part lists this printer type.
            var parts = new Collection<LabelPartInfo>();

            foreach (
                LabelPartInfo part in
                    Parts.Where(part => part.PrinterTypes.Any(printerType => printerType.Id == id)))
            {
                parts.Add(part);
            }

            return parts;
        }

        /// <summary>
        /// Gets the printer type info from parts XML stored in memory.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns>PrinterTypeInfo</returns>
        public PrinterTypeInfo GetPrinterTypeInfoByName(string printerName)
        {
            PrinterTypeInfo printerTypeInfo = null;
            // The name is mapped through PartsDbHelpers first, and the key it returns is matched
            // against Name ignoring case. Returns null when nothing matches.
            var filteredName = PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName);
            foreach (PrinterTypeInfo info in PrinterTypes)
            {
                if (String.Compare(info.Name, filteredName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    printerTypeInfo = info;
                    break;
                }
            }

            return printerTypeInfo;
        }

        /// <summary>
        /// Gets the printer type info from parts XML stored in memory.
        /// </summary>
        /// <param name="id">The printer type id.</param>
        /// <returns>PrinterTypeInfo</returns>
        public PrinterTypeInfo GetPrinterTypeInfoById(Guid id)
        {
            // Returns the first printer type with this id, or null; with duplicate ids the
            // earliest entry wins.
            return PrinterTypes.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Gets the family info from parts XML stored in memory.
        /// </summary>
        /// <param name="familyName">Name of the family.</param>
        /// <returns>LabelFamilyInfo</returns>
        public LabelFamilyInfo GetLabelFamilyInfoByName(string familyName)
        {
            // Compares family names ignoring case. Unlike the printer lookup, the name is used as
            // given, with no key mapping.
            return Families.FirstOrDefault(item => String.Compare(item.Name, familyName, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Gets the family info from parts XML stored in memory.
        /// </summary>
        /// <param name="id">The id of the label family.</param>
        /// <returns>LabelFamilyInfo</returns>
        public LabelFamilyInfo GetLabelFamilyInfoById(Guid id)
        {
            return Families.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Gets the ribbon color info from parts XML stored in memory.
        /// </summary>
        /// <param name="id">The ribbon color id.</param>
        /// <returns>RibbonColor</returns>
        public RibbonColor GetRibbonColorById(Guid id)
        {
            return RibbonColors.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Gets the  tape color info from parts XML stored in memory.
        /// </summary>
        /// <param name="id">The tape color id.</param>
        /// <returns>TapeColor</returns>
        public TapeColor GetTapeColorById(Guid id)
        {
            return TapeColors.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Gets the tape color info from parts XML stored in memory.
        /// </summary>
        /// <param name="partName">The part name.</param>
        /// <returns>TapeColor</returns>
        public TapeColor GetTapeColorByPartName(string partName)
        {
            // Searches the related parts of every part, in Parts order, and returns the colour of
            // the first whose PartName matches ignoring case. Returns null when none match.
            var relPart = Parts.SelectMany(p => p.RelatedParts).FirstOrDefault(
                    p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));


            return relPart?.Color;
        }

        public TapeColor GetTapeColorByYNumber(string yNumber)
        {
            // Same search by Y number. Unlike GetLabelPartByYNumber, there is no M610 preference
            // and no cache.
            var relPart = Parts.SelectMany(p => p.RelatedParts).FirstOrDefault(
                p => string.Equals(p.YNumber, yNumber, StringComparison.OrdinalIgnoreCase));


            return relPart?.Color;
        }

        public TapeColor GetTapeColorByColor(Color color)
        {
            // System.Drawing.Color equality also compares whether a colour is named. So Color.Red
            // does not match Color.FromArgb(255, 0, 0) here, even though the channels are the
            // same.
            return m_tapeColors.FirstOrDefault(tapeColor => tapeColor.BrushColor == color);
        }

        /// <summary>
        /// Empties all five collections and both caches. XmlDocument and IsPartsFileLoaded are left
        /// as they are.
        /// </summary>
        public void ClearData()
        {
            PrinterTypes.Clear();
            Families.Clear();
            Parts.Clear();
            _lastYNumber = null;
            _lastLabelPartInfo = null;
            _lastById = Guid.Empty;
            _lastLabelPartInfoById = null;
            TapeColors.Clear();
            RibbonColors.Clear();
        }
        /// <summary>
        /// Copies all information but '<see cref="Parts"/>'  from one <see cref="PartsDatabase"/> to another.
        /// </summary>
        /// <param name="destination">The <see cref="PartsDatabase"/> that will be copied to.</param>
        public bool CopyNonPartData(PartsDatabase destination)
        {
            // Adds to destination each printer type, family, ribbon colour and tape colour it does
            // not already contain, judged by Contains and so by the item type's equality. Items
            // are shared, not copied, and Parts is untouched. Returns true only if something was
            // added; copying into a clone of this database, for example, returns false.
            bool somethingWasCopied = false;

            foreach (PrinterTypeInfo printerType in PrinterTypes.Where(pti => !destination.PrinterTypes.Contains(pti)))
            {
                destination.PrinterTypes.Add(printerType);
                somethingWasCopied = true;
            }

            foreach (LabelFamilyInfo familyInfo in Families.Where(familyInfo => !destination.Families.Contains(familyInfo)))
            {
                destination.Families.Add(familyInfo);
                somethingWasCopied = true;
            }

            foreach (RibbonColor ribbon in RibbonColors.Where(ribbon => !destination.RibbonColors.Contains(ribbon)))
            {
                destination.RibbonColors.Add(ribbon);
                somethingWasCopied = true;
            }

            foreach (TapeColor tape in TapeColors.Where(tape => !destination.TapeColors.Contains(tape)))
            {
                destination.TapeColors.Add(tape);
                somethingWasCopied = true;
            }

            return somethingWasCopied;
        }
        #endregion Public
        #region Optized Images.db Storage
        /// <summary>
        /// Leaves XmlDocument null, so this instance is filled by ReadOptimizedPartsDbRecords; Load
        /// and the XML fallback lookups need a document.
        /// </summary>
        public PartsDatabase() { }

        public void WriteOptimizedPartsDbRecords(Stream partsBinary)
        {
            // UTF-8 matches the default encoding of the BinaryReader used on read. leaveOpen true
            // keeps the caller's stream open after the writer is disposed.
            using (BinaryWriter bw = new BinaryWriter(partsBinary,Encoding.UTF8,true))
            {
                // Strings are written length-prefixed. The layout is the signature, RecordId, then
                // a count and records for tape colours, ribbon colours, families, printer types
                // and parts, in that order, which ReadOptimizedPartsDbRecords reads back step for
                // step.
                bw.Write(_optimizedPartsDbSignature);
                bw.Write(RecordId);
                // Ids are collected in collection order, the same order in which the reader
                // rebuilds these collections.
                var tapeColorIds = new List<Guid>(TapeColors.Count);
                bw.Write(TapeColors.Count);
                foreach (var tapeColor in TapeColors)
                {
                    tapeColor.WriteOptimizedPartsDbRecords(bw);
                    tapeColorIds.Add(tapeColor.Id);
                }

                bw.Write(RibbonColors.Count);
                foreach (var ribbonColor in RibbonColors)
                {
                    ribbonColor.WriteOptimizedPartsDbRecords(bw);
                }

                var familyIds = new List<Guid>();
                bw.Write(Families.Count);
                foreach (var labelFamily in Families)
                {
                    labelFamily.WriteOptimizedPartsDbRecords(bw);
                    familyIds.Add(labelFamily.Id);
                }

                bw.Write(PrinterTypes.Count);
                List<Guid> printerTypeIds = new List<Guid>(PrinterTypes.Count);
                foreach (var printerType in PrinterTypes)
                {
                    printerType.WriteOptimizedPartsDbRecords(bw);
                    printerTypeIds.Add(printerType.Id);
                }

                // Each part is written with mappers built from the printer type, tape colour and
                // family ids. The reader hands parts arrays of those same collections, so the
                // order of ids here and of items there must agree.
                var printTypes = new GuidToIndexMapper();
                printTypes.Setup(printerTypeIds.ToArray());

                var tapes = new GuidToIndexMapper();
                tapes.Setup(tapeColorIds.ToArray());

                var families = new GuidToIndexMapper();
                families.Setup(familyIds.ToArray());

                bw.Write(Parts.Count);
                foreach (LabelPartInfo part in Parts)
                {
                    part.WriteOptimizedPartsDbRecords(bw, tapes, printTypes, families);
                }
            }
        }

        public void ReadOptimizedPartsDbRecords(Stream appPartsDbBin)
        {
            ClearData();
            // The reader is created without leaveOpen, so disposing it at the end of the using
            // block also closes the caller's stream.
            using (BinaryReader br = new BinaryReader(appPartsDbBin))
            {
                // signature
                var signature = br.ReadString();

                // record id
                var recordKey = br.ReadString();

                // The two header strings above are read in the writer's order to reach the first
                // count. Each count is a 32-bit int followed by that many records.
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var tapeColor = new TapeColor();
                    tapeColor.ReadOptimizedPartsDbRecords(br);
                    TapeColors.Add(tapeColor);
                }

                count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var ribbon = new RibbonColor();
                    ribbon.ReadOptimizedPartsDbRecords(br);
                    RibbonColors.Add(ribbon);
                }

                count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var family = new LabelFamilyInfo();
                    family.ReadOptimizedPartsDbRecords(br);
                    Families.Add(family);
                }

                count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var printerType = new PrinterTypeInfo();
                    printerType.ReadOptimizedPartsDbRecords(br);
                    PrinterTypes.Add(printerType);
                }

                count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var part = new LabelPartInfo();
                    // Parts are read last and given arrays of the already rebuilt tape colours,
                    // printer types and families. ToArray runs once per part, but always over the
                    // same complete lists.
                    part.ReadOptimizedPartsDbRecords(br, TapeColors.ToArray(), PrinterTypes.ToArray(), Families.ToArray());
                    Parts.Add(part);
                }

                // After a binary load, parts count as loaded, so with the default argument the
                // name and Y number lookups use Parts and never touch XmlDocument.
                IsPartsFileLoaded = true;
            }
        }

        #endregion Optized Images.db Storage

        #endregion Methods
    }

    /// <summary>
    /// Printer-specific size, margin and gap values plus an optional sensor type, tagged with a
    /// driver name. All-zero numbers with no sensor type count as no adjustment: nothing is written
    /// to XML, and the binary form holds only a false flag.
    /// </summary>
    public class PrinterAdjustment : ICloneable
    {
        /// <summary>
        /// Written first in every binary record, even when there is nothing else to save.
        /// </summary>
        private const string RecordId = "PA-1";

        #region Constructors

        public PrinterAdjustment()
        {
        }

        public PrinterAdjustment(PrinterAdjustment adj)
        {
            // Copies all eight properties. Driver is an immutable string and SensorType a nullable
            // value, so nothing in the copy can be changed through the source.
            if (adj == null) throw new ArgumentNullException("adj");

            Driver = adj.Driver;
            Width = adj.Width;
            Height = adj.Height;
            MarginLeft = adj.MarginLeft;
            MarginTop = adj.MarginTop;
            GapVertical = adj.GapVertical;
            GapHorizontal = adj.GapHorizontal;
            SensorType = adj.SensorType;
        }

        #endregion Constructors

        #region Properties

        public string Driver { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MarginLeft { get; set; }
        public int MarginTop { get; set; }
        public int GapVertical { get; set; }
        public int GapHorizontal { get; set; }
        public PartSensorType? SensorType { get; set; }

        public bool HasAdjustmentsToSave
        {
            get
            {
                // Driver is ignored here: an adjustment with only a driver name, or with all
                // numbers 0 and no sensor type, has nothing to save.
                if (Width != 0 || Height != 0 || MarginLeft != 0 || MarginTop != 0 || GapVertical != 0 ||
                    GapHorizontal != 0 || SensorType != null) return true;
                return false;
            }
        }
        #endregion Properties

        #region Methods

        #region Public

        public void SaveToXml(XElement parentNode)
        {
            // When there is nothing to save, no element is added to parentNode, so a later load
            // finds no element for this adjustment.
            if (!HasAdjustmentsToSave) return;

            // Driver must be non-null here, because an XAttribute cannot take a null value.
            // Numbers use the invariant culture so they read back with XmlConvert.ToInt32.
            XElement adjust = new XElement("PrinterAdjustment",
                                        new XAttribute("Driver", Driver),
                                        new XElement("Width", Width.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("Height", Height.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("MarginLeft", MarginLeft.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("MarginTop", MarginTop.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("GapVertical", GapVertical.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("GapHorizontal", GapHorizontal.ToString(CultureInfo.InvariantCulture)));

            if (SensorType != null)
            {
                // The enum name is written and parsed back by LoadFromXml with Enum.Parse; no
                // element is written for a null sensor type.
                XElement sensorNode = new XElement("SensorType", SensorType.ToString());
                adjust.Add(sensorNode);
            }

            parentNode.Add(adjust);

        }

        public  void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(RecordId);
            if (!HasAdjustmentsToSave)
            {
                binaryWriter.Write(false);
                return;
            }

            binaryWriter.Write(true);
            // BinaryWriter cannot write a null string, so Driver must be set whenever
            // HasAdjustmentsToSave is true.
            binaryWriter.Write(Driver);
            binaryWriter.Write(Width);
            binaryWriter.Write(Height);
            binaryWriter.Write(MarginLeft);
            binaryWriter.Write(MarginTop);
            binaryWriter.Write(GapVertical);
            binaryWriter.Write(GapHorizontal);
            if (SensorType != null)
            {
                // The sensor type is stored as one signed byte, with -2 standing for null. Every
                // PartSensorType value must therefore fit in sbyte, and none may be -2, or it
                // would read back as null.
                binaryWriter.Write((sbyte)SensorType.Value);
            }
            else
            {
                binaryWriter.Write((sbyte)-2);
            }

        }
        /// <summary>
        /// Loads all parameters from xml.
        /// </summary>
        /// <param name="node">The node.</param>
        public void LoadFromXml(XElement node)
        {
            // The Driver attribute is required. A missing numeric element leaves that property at
            // its current value rather than resetting it to zero, while a missing SensorType
            // element sets it to null.
            Driver = node.Attribute("Driver").Value;

            XElement child = node.Element("Width");
            // XmlConvert.ToInt32 is culture-independent and throws on text that is not a valid
            // 32-bit integer.
            if (child != null) Width = XmlConvert.ToInt32(child.Value);

            child = node.Element("Height");
            if (child != null) Height = XmlConvert.ToInt32(child.Value);

            child = node.Element("MarginLeft");
            if (child != null) MarginLeft = XmlConvert.ToInt32(child.Value);

            child = node.Element("MarginTop");
            if (child != null) MarginTop = XmlConvert.ToInt32(child.Value);

            child = node.Element("GapVertical");
            if (child != null) GapVertical = XmlConvert.ToInt32(child.Value);

            child = node.Element("GapHorizontal");
            if (child != null) GapHorizontal = XmlConvert.ToInt32(child.Value);

            child = node.Element("SensorType");
            // Enum.Parse here is case-sensitive and also accepts a numeric string.
            if (child != null) SensorType = (PartSensorType)Enum.Parse(typeof(PartSensorType), child.Value);
            else SensorType = null;
        }

        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // Fields are read in the writer's order: record id, flag, then driver, six ints and
            // the sensor byte.
            var recordId = binaryReader.ReadString();
            bool somethingToDo = binaryReader.ReadBoolean();

            // A false flag returns at once and leaves every property at its current value, so on a
            // fresh instance the numbers stay 0 and SensorType stays null.
            if (!somethingToDo)
            {
                return;
            }

            Driver = binaryReader.ReadString();
            Width = binaryReader.ReadInt32();
            Height = binaryReader.ReadInt32();
            MarginLeft = binaryReader.ReadInt32();
            MarginTop = binaryReader.ReadInt32();
            GapVertical = binaryReader.ReadInt32();
            GapHorizontal = binaryReader.ReadInt32();
            sbyte sensorType = binaryReader.ReadSByte();

            // -2 is the writer's marker for no sensor type; any other byte is cast straight to
            // PartSensorType.
            if (sensorType == -2)
            {
                SensorType = null;
                return;
            }

            SensorType = (PartSensorType) sensorType;
        }
        #region ICloneable Members

        /// <summary>
        /// Same field-by-field copy as the copy constructor, returned as object for ICloneable.
        /// </summary>
        public object Clone()
        {
            PrinterAdjustment copy = new PrinterAdjustment();
            copy.Driver = this.Driver;
            copy.Width = this.Width;
            copy.Height = this.Height;
            copy.MarginLeft = this.MarginLeft;
            copy.MarginTop = this.MarginTop;
            copy.GapVertical = this.GapVertical;
            copy.GapHorizontal = this.GapHorizontal;
            copy.SensorType = this.SensorType;

            return copy;
        }

        #endregion ICloneable Members

        #endregion Public

        #endregion Methods
    }
}

/*
 * Reads and extends UK pipemarker classifications from two sources. UKPipemarkerDataAccess parses
 * a supplied stream through its base class and fills the basic and safety color lists from the
 * British national standard. Only then does it build classifications, because each classification
 * resolves its color ids against those lists. UKPipemarkerCustomDataAccess keeps a user file in
 * the data directory: Load makes sure the file exists, copying an embedded resource when it is
 * missing, and then reads it. SaveClassification appends one element, writes the file back and
 * calls Load again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Collections.Generic;
using Pipemarkers.PipemarkerDataAccessLayer;

namespace Pipemarkers.UKStandard
{
    /// <summary>
    /// Manages the custom classification file. Both color lists start empty and serve only as
    /// lookup tables while classifications are read, so they must hold every referenced color
    /// before Load for ids to resolve.
    /// </summary>
    public class UKPipemarkerCustomDataAccess : IUKPipemarkerCustomDataAccess
    {
        private const string UK_PIPEMARKER_CUSTOM_FILE_NAME = "CustomizedClassification.xml";
        private const string UK_PIPEMARKER_CUSTOM_FILE_CHEMICAL_XML_NODE = "Chemical";
        private const string UK_PIPEMARKER_CUSTOM_FILE_RESOURCES_DIRECTORY = "Standards.UkStandard.Resources";
        private const string UK_PIPEMARKER_CUSTOM_FILE_NATIONALSTANDARD_XML_NODE = "NationalStandard";
        private const string UK_PIPEMARKER_CUSTOM_FILE_CLASSIFICATIONS_XML_NODE = "Classifications";
        private const string UK_PIPEMARKER_CUSTOM_FILE_CLASSIFICATION_XML_NODE = "Classification";
        private const string UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE = "ColorNorm";
        private const string UK_PIPEMARKER_CUSTOM_FILE_BASICCOLOR_XML_NODE = "BasicIdColor";
        private const string UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLORS_XML_NODE = "SafetyOrCodeColors";
        private const string UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLOR_XML_NODE = "SafetyOrCodeColor";
        private const string UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE = "PipeContents";
        private const string UK_PIPEMARKER_NATIONAL_STANDARD = "British";
        private const string UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE_ATTRIBUTE = "Category";
        private const string UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE = "Id";
        private const string UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE_ATTRIBUTE = "Name";
        private const string UK_PIPEMARKER_NATIONAL_COLORNORM = @"BS 1710 (United Kingdom)";

        public IEnumerable<PipemarkerColorNorm> BasicIdColors { get; set; }
        public IEnumerable<PipemarkerColorNorm> SafetyAndColorCodes { get; set; }

        private List<PipemarkerClassification> _classifications;
        public List<PipemarkerClassification> Classifications { get => _classifications; set => _classifications = value; }

        /// <summary>
        /// Root prefix of the embedded resource name; joined with the resources directory and file
        /// name it gives Pipemarkers.Standards.UkStandard.Resources.CustomizedClassification.xml.
        /// </summary>
        private string UK_PIPERMARKER_CUSTOM_FILE_NAMESPACE = "Pipemarkers";

        /// <summary>
        /// Directory of the custom file; the read path and the save path are both Path.Combine of
        /// this and the file name, so they are the same file.
        /// </summary>
        private string _pipemarkerDataUri;

        /// <summary>
        /// Any exception from the first Load is caught and its message is returned in
        /// validationError; on success validationError is the empty string. After a failure,
        /// Classifications is an empty list, whichever step threw.
        /// </summary>
        public UKPipemarkerCustomDataAccess(string pipemarkerDataUri, out string validationError)
        {
            BasicIdColors = new List<PipemarkerColorNorm>();
            SafetyAndColorCodes = new List<PipemarkerColorNorm>();
            _classifications = new List<PipemarkerClassification>();
            _pipemarkerDataUri = pipemarkerDataUri;
            try
            {
                Load();
                validationError = string.Empty;
            }
            catch (Exception e)
            {
                validationError = e.Message;
            }
        }

        /// <summary>
        /// A file that exists but does not parse makes Load return without reading, leaving
        /// Classifications as it was; a missing file is first recreated from the embedded copy and
        /// then read.
        /// </summary>
        public void Load()
        {
            var bret = IsUKPipemarkerCustomFileFine();
            if (bret)
            {
                ReadUKPipemarkerCustomFile();
            }
        }

        /// <summary>
        /// Reopens the file from disk instead of using the loaded state, appends, saves to the same
        /// path and reloads, so Classifications is rebuilt from the saved file. XDocument.Load
        /// throws on a missing or malformed file, and that exception reaches the caller.
        /// </summary>
        public void SaveClassification(CustomUKPipemarkersClassification classification)
        {
            var bret = false;
            var ukPipemarkerCustomFileURL = GetUKPipermarkerCustomFileUrl();
            var ukPipemarkerCustomFileXDocument = OpenUKPipemarkerCustomFile(ukPipemarkerCustomFileURL);
            if (ukPipemarkerCustomFileXDocument != null)
            {
                bret = AddingClassificationToXDocument(ukPipemarkerCustomFileXDocument, classification);
                if (bret)
                {
                    var saveClassificationsUrl = GetSaveUKPipermarkerCustomFileUrl();
                    ukPipemarkerCustomFileXDocument.Save(saveClassificationsUrl);
                    Load();
                }
            }
        }

        /// <summary>
        /// get the url of custom uk pipemarker file to save new classifications
        /// </summary>
        /// <returns></returns>
        private string GetSaveUKPipermarkerCustomFileUrl()
        {
            var ukPipemarkerCustomFileUrl = Path.Combine(_pipemarkerDataUri, UK_PIPEMARKER_CUSTOM_FILE_NAME);
            return ukPipemarkerCustomFileUrl;
        }

        /// <summary>
        /// adding new classification to classifications xml node
        /// </summary>
        /// <param name="legendTextXDocument"></param>
        /// <param name="classification"></param>
        /// <returns></returns>
        private bool AddingClassificationToXDocument(XDocument legendTextXDocument, CustomUKPipemarkersClassification classification)
        {
            // Appends under the first Classifications element anywhere in the document, whichever
            // NationalStandard holds it, while reading collects only Classification elements under
            // the British standard; with no Classifications element nothing is added.
            var classificationsNode = GetClassificationsNode(legendTextXDocument);
            if (classificationsNode != null)
            {
                var safetyColorsElement = new XElement(UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLORS_XML_NODE);
                // Guid.Empty marks an unused slot: one safety color writes a single
                // SafetyOrCodeColor child, and none writes an empty SafetyOrCodeColors element.
                // The reader takes the first child as color one and the second as color two.
                if (classification.SafetyColorOne != System.Guid.Empty)
                {
                    safetyColorsElement.Add(new XElement(UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLOR_XML_NODE, new XAttribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE, classification.SafetyColorOne)));
                }
                if (classification.SafetyColorTwo != System.Guid.Empty)
                {
                    safetyColorsElement.Add(new XElement(UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLOR_XML_NODE, new XAttribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE, classification.SafetyColorTwo)));
                }
                // A Guid given as attribute content is written in its hyphenated form without
                // braces, the form the custom reader compares basic color ids against.
                var basicColorElement = new XElement(UK_PIPEMARKER_CUSTOM_FILE_BASICCOLOR_XML_NODE, new XAttribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE, classification.BasicColor));
                // The color norm name is always the UK norm constant; the reader never checks it.
                var colorNormElement = new XElement(UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE, new XAttribute(UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE_ATTRIBUTE, UK_PIPEMARKER_NATIONAL_COLORNORM), basicColorElement, safetyColorsElement);
                var pipeContentsElement = new XElement(UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE, new XAttribute(UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE_ATTRIBUTE, classification.Category));
                var classificationElement = new XElement(UK_PIPEMARKER_CUSTOM_FILE_CLASSIFICATION_XML_NODE, colorNormElement, pipeContentsElement);
                ((XElement)classificationsNode).Add(classificationElement);
            }
            return true;
        }

        /// <summary>
        /// get the url of custom uk pipemarker file to read existing classifications
        /// </summary>
        /// <returns></returns>
        private string GetUKPipermarkerCustomFileUrl()
        {
            var ukPipemarkerCustomFileUrl = Path.Combine(_pipemarkerDataUri, UK_PIPEMARKER_CUSTOM_FILE_NAME);
            return ukPipemarkerCustomFileUrl;
        }

        /// <summary>
        /// Copies the embedded base file byte for byte to fileName, reading the whole resource at
        /// once by its Length. A missing resource gives a null stream, and the BinaryReader
        /// constructor then throws. OpenOrCreate here only ever creates, because the caller reaches
        /// this only when the file is absent.
        /// </summary>
        private bool ExtractEmbededResourceBaseFile(string baseFileName, string fileName)
        {
            Assembly asm = Assembly.GetCallingAssembly();
            using (Stream resourceStream = asm.GetManifestResourceStream($"{UK_PIPERMARKER_CUSTOM_FILE_NAMESPACE}.{UK_PIPEMARKER_CUSTOM_FILE_RESOURCES_DIRECTORY}.{baseFileName}"))
            {
                using (var br = new BinaryReader(resourceStream))
                {
                    using (var fs = new FileStream(fileName, FileMode.OpenOrCreate))
                    {
                        using (var bw = new BinaryWriter(fs))
                        {
                            bw.Write(br.ReadBytes((int)resourceStream.Length));
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Treats the file as fine when it exists and parses as XML; the parsed document is
        /// discarded, and any parse error gives false. When the file is absent, the embedded file
        /// named baseFileName is written to that path, and the copy's result is returned.
        /// </summary>
        private bool ValidateUKPipermarkerCustomFile(string baseFileName, string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    var xDoc = XDocument.Load(fileName);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                var bret = ExtractEmbededResourceBaseFile(baseFileName, fileName);
                return bret;
            }
        }
        private bool IsUKPipemarkerCustomFileFine()
        {
            var ukPipemarkerCustomFileURL = GetUKPipermarkerCustomFileUrl();
            var bret = ValidateUKPipermarkerCustomFile(UK_PIPEMARKER_CUSTOM_FILE_NAME, ukPipemarkerCustomFileURL);
            return bret;
        }

        private XDocument OpenUKPipemarkerCustomFile(string ukPipemarkerCustomFileURL)
        {
            XDocument ukPipemarkerCustomFileXDocument = XDocument.Load(ukPipemarkerCustomFileURL);
            return ukPipemarkerCustomFileXDocument;
        }

        private XNode GetClassificationsNode(XDocument ukPipemarkerCustomFileXDocument)
        {
            var xNode = ukPipemarkerCustomFileXDocument.Descendants(UK_PIPEMARKER_CUSTOM_FILE_CLASSIFICATIONS_XML_NODE).FirstOrDefault();
            return xNode;
        }

        /// <summary>
        /// Compares the Name attribute by exact, case-sensitive equality; returns null when no
        /// NationalStandard matches.
        /// </summary>
        private XElement GetStandardNode(XDocument pipemarkerDataDoc, string standardName)
        {
            var standard = pipemarkerDataDoc.Descendants(UK_PIPEMARKER_CUSTOM_FILE_NATIONALSTANDARD_XML_NODE).FirstOrDefault(s => s.Attribute(UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE_ATTRIBUTE).Value == standardName);
            return standard;
        }

        /// <summary>
        /// Value is the joined text of a Chemical element and all its descendants. Empty ones are
        /// skipped; duplicates are kept, in document order.
        /// </summary>
        private List<string> GetChemicals(XContainer pipemarkerDataDoc)
        {
            var chemicals = pipemarkerDataDoc.Descendants(UK_PIPEMARKER_CUSTOM_FILE_CHEMICAL_XML_NODE).Where(chemical => !string.IsNullOrEmpty(chemical.Value)).Select(chemical => chemical.Value);
            return chemicals.ToList();
        }

        /// <summary>
        /// Builds one classification per Classification element below the standard node, in
        /// document order. The category comes from PipeContents, the chemicals from Chemical
        /// descendants, and the default scheme from the matching BasicIdColors entry.
        /// </summary>
        private List<PipemarkerClassification> GetPipemarkerClassifications(XElement standardNode)
        {
            var classifications = new List<PipemarkerClassification>();
            var classificationNodes = standardNode.Descendants(UK_PIPEMARKER_CUSTOM_FILE_CLASSIFICATION_XML_NODE);
            foreach (var classificationNode in classificationNodes)
            {
                var chemicals = GetChemicals(classificationNode);
                var contentsCategory = classificationNode.Element(UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE).Attribute(UK_PIPEMARKER_CUSTOM_FILE_PIPECONTENTS_XML_NODE_ATTRIBUTE).Value;
                var colorNormNode = classificationNode.Element(UK_PIPEMARKER_CUSTOM_FILE_COLORNORM_XML_NODE);
                var basicColorId = colorNormNode.Element(UK_PIPEMARKER_CUSTOM_FILE_BASICCOLOR_XML_NODE).Attribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE).Value;
                // The stored Guid is turned to text with ToString(), hyphenated without braces,
                // and compared ignoring case, so upper- and lower-case hex digits both match but a
                // braced id does not.
                var newBasicColor = BasicIdColors.FirstOrDefault(x => string.Compare(x.Id.Value.ToString(), basicColorId, System.StringComparison.InvariantCultureIgnoreCase) == 0);
                var ukClassification = new UKPipemarkerClassification(contentsCategory, chemicals, newBasicColor.ColorScheme);
                // Only the first two SafetyOrCodeColor elements count; later ones are ignored.
                // Safety ids are parsed to Guid, which throws FormatException on malformed text,
                // and compared by value. An id with no match leaves that slot null.
                var safetyColors = colorNormNode.Descendants(UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLORS_XML_NODE).Descendants(UK_PIPEMARKER_CUSTOM_FILE_SAFETYCOLOR_XML_NODE).ToList();
                if (safetyColors.Count > 0)
                {
                    var safetyOrCodeColorUr = safetyColors[0].Attribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE).Value;
                    if (safetyOrCodeColorUr != null)
                    {
                        var safetyOrCodeColorGuid = new Guid(safetyOrCodeColorUr);
                        ukClassification.SafetyAndCodeColorOne = SafetyAndColorCodes.FirstOrDefault(x => x.Id.HasValue && safetyOrCodeColorGuid == x.Id.Value);
                    }
                }
                if (safetyColors.Count > 1)
                {
                    var safetyOrCodeColorUrl = safetyColors[1].Attribute(UK_PIPEMARKER_CUSTOM_FILE_COLORS_XML_NODE_ATTRIBUTE).Value;
                    if (safetyOrCodeColorUrl != null)
                    {
                        var safetyOrCodeColorGuid = new Guid(safetyOrCodeColorUrl);
                        ukClassification.SafetyAndCodeColorTwo = SafetyAndColorCodes.FirstOrDefault(x => x.Id.HasValue && safetyOrCodeColorGuid == x.Id.Value);
                    }
                }

                classifications.Add(ukClassification);
            }
            return classifications;
        }

        /// <summary>
        /// Always reads the British standard; other national standards in the same file are
        /// ignored.
        /// </summary>
        private bool ReadUKPipemarkerCustomXDocument(XDocument ukPipemarkerCustomFileXDocument, out List<PipemarkerClassification> classifications)
        {
            XElement standardNode = GetStandardNode(ukPipemarkerCustomFileXDocument, UK_PIPEMARKER_NATIONAL_STANDARD);
            classifications = GetPipemarkerClassifications(standardNode);
            return true;
        }

        /// <summary>
        /// Sets the field to a new list and then passes the field itself as the out argument, so if
        /// reading throws, Classifications is empty rather than holding the previous load.
        /// </summary>
        private bool ReadUKPipemarkerCustomFile()
        {
            var bret = false;
            _classifications = new List<PipemarkerClassification>();
            var ukPipemarkerCustomFileURL = GetUKPipermarkerCustomFileUrl();
            var ukPipemarkerCustomFileXDocument = OpenUKPipemarkerCustomFile(ukPipemarkerCustomFileURL);
            if (ukPipemarkerCustomFileXDocument != null)
            {
                bret = ReadUKPipemarkerCustomXDocument(ukPipemarkerCustomFileXDocument, out _classifications);
            }
            return bret;
        }
    }

    /// <summary>
    /// Stream-backed UK data source; custom file support is optional and attached through
    /// CustomDataAccess, which starts as null.
    /// </summary>
    internal class UKPipemarkerDataAccess : PipemarkerDataAccessLayer.PipemarkerDataAccessLayer, IUKPipemarkerDataAccess
    {
        private const string PIPEMARKER_NATIONAL_STANDARD = "British";
        public IUKPipemarkerCustomDataAccess CustomDataAccess { get; set; }
        public IEnumerable<PipemarkerColorNorm> BasicIdColors { get; private set; }
        public IEnumerable<PipemarkerColorNorm> SafetyAndColorCodes { get; private set; }

        public UKPipemarkerDataAccess(Stream pipemarkerData, out string validationError)
            : base(pipemarkerData, out validationError)
        {
            CustomDataAccess = null;
            // A document that could not be read is left to the caller, who gets the error.
            if (PipemarkerDocument == null) return;
            var standardNode = GetStandardNode(PipemarkerDocument, PIPEMARKER_NATIONAL_STANDARD);
            var basicColorNodes = standardNode.Descendants("BasicIdColors").ToList();
            var safetyAndCodeColorNodes = standardNode.Descendants("SafetyAndCodeColors").ToList();
            // Both color lists must be filled before GetPipemarkerClassifications runs, since it
            // looks up every basic and safety color id in them.
            BasicIdColors = GetPipemarkerColorNorms(basicColorNodes);
            SafetyAndColorCodes = GetPipemarkerColorNorms(safetyAndCodeColorNodes);
            ColorNormStandard = new PipemarkerColorNormStandard(PipemarkerStandard.UK, null, null, GetPipemarkerClassifications(standardNode));
        }

        private List<PipemarkerClassification> GetPipemarkerClassifications(XElement standardNode)
        {
            var classifications = new List<PipemarkerClassification>();
            var classificationNodes = standardNode.Descendants("Classification");
            foreach (var classificationNode in classificationNodes)
            {
                var chemicals = GetChemicals(classificationNode);
                var contentsCategory = classificationNode.Element("PipeContents").Attribute("Category").Value;
                var colorNormNode = classificationNode.Element("ColorNorm");
                var basicColorId = colorNormNode.Element("BasicIdColor").Attribute("Id").Value;
                // Unlike the custom reader, this uses the "B" format, hyphenated and wrapped in
                // braces, so a BasicIdColor Id in the stream matches only when written with
                // braces, in either letter case.
                var newBasicColor = BasicIdColors.FirstOrDefault(x => string.Compare(x.Id.Value.ToString("B"), basicColorId, System.StringComparison.InvariantCultureIgnoreCase) == 0);
                var ukClassification = new UKPipemarkerClassification(contentsCategory, chemicals, newBasicColor.ColorScheme);
                // Safety ids are parsed and compared as Guid values, so braced and unbraced forms
                // both match; only the first two count.
                var safetyColors = colorNormNode.Descendants("SafetyOrCodeColors").Descendants("SafetyOrCodeColor").ToList();
                if (safetyColors.Count > 0)
                {
                    var safetyOrCodeColorUr = safetyColors[0].Attribute("Id").Value;
                    if (safetyOrCodeColorUr != null)
                    {
                        var safetyOrCodeColorGuid = new Guid(safetyOrCodeColorUr);
                        ukClassification.SafetyAndCodeColorOne = SafetyAndColorCodes.FirstOrDefault(x => x.Id.HasValue && safetyOrCodeColorGuid == x.Id.Value);
                    }
                }
                if (safetyColors.Count > 1)
                {
                    var safetyOrCodeColorUrl = safetyColors[1].Attribute("Id").Value;
                    if (safetyOrCodeColorUrl != null)
                    {
                        var safetyOrCodeColorGuid = new Guid(safetyOrCodeColorUrl);
                        ukClassification.SafetyAndCodeColorTwo = SafetyAndColorCodes.FirstOrDefault(x => x.Id.HasValue && safetyOrCodeColorGuid == x.Id.Value);
                    }
                }

                classifications.Add(ukClassification);
            }
            return classifications;
        }

        /// <summary>
        /// Does nothing while no custom data access is assigned.
        /// </summary>
        public void LoadCustomDataAccess()
        {
            if(CustomDataAccess != null)
            {
                CustomDataAccess.Load();
            }
        }

        /// <summary>
        /// Forwards to the custom data access, which rewrites its file and reloads; skipped when
        /// none is assigned.
        /// </summary>
        public void SaveCustomClassification(CustomUKPipemarkersClassification classification)
        {
            if (CustomDataAccess != null)
            {
                CustomDataAccess.SaveClassification(classification);
            }
        }
    }
}

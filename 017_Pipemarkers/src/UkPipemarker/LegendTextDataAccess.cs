/*
 * Keeps an in-memory list of legend texts that is backed by a LegendText.xml file in the directory
 * passed to the constructor. The constructor checks that file first. If the file is missing, a
 * copy of the embedded resource is written there. If the file exists, it must parse as XML. Only
 * when that check passes are the texts loaded from the LegendText elements under the first
 * LegendTexts element. Saving reloads the file from disk, appends one element, writes the file
 * back to the same path and then adds the text to the in-memory list.
 */
#nullable enable
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Pipemarkers.UkPipemarker
{
    public class LegendTextDataAccess : ILegendTextDataAccess
    {
        #region Legend Texts Constans

        private const string LEGEND_TEXT_FILE_NAME = "LegendText.xml";
        /// <summary>
        /// ExtractEmbededResourceBaseFile joins LEGEND_TEXT_NAMESPACE, this value and the file name
        /// into the manifest name "Pipemarkers.Standards.UkStandard.Resources.LegendText.xml".
        /// </summary>
        private const string LEGEND_TEXT_RESOURCES_DIRECTORY = $"Standards.UkStandard.Resources";
        private const string LEGEND_TEXT_ROOT_XML_NODE = "UkPipeMakerLegendTexts";
        private const string LEGEND_TEXT_LEGENDTEXTS_XML_NODE = "LegendTexts";
        private const string LEGEND_TEXT_LEGENDTEXT_XML_NODE = "LegendText";

        #endregion

        private readonly string _legendTextURL;
        /// <summary>
        /// Holds the texts in file order, and later in the order they were saved;
        /// ReadLegendTextFile replaces the whole list.
        /// </summary>
        private IList<string> _legendTextsList;
        private string LEGEND_TEXT_NAMESPACE = "Pipemarkers";
        public LegendTextDataAccess(string legendTextURL)
        {
            _legendTextURL = legendTextURL;
            _legendTextsList = new List<string>();

            // If the file exists but fails to parse, loading is skipped and the list stays empty,
            // so ExistLegendTexts returns false for every text.
            var result = IsLegendTextFileFine();
            if (result) ReadLegendTextFile();
        }
        public bool ExistLegendTexts(string legendText)
        {
            // The match ignores case, so "steam" counts as present when "STEAM" was loaded.
            var result = _legendTextsList.Any(lt => string.Equals(lt, legendText, System.StringComparison.OrdinalIgnoreCase));
            return result;
        }
        public IList<string> GetLegendTexts()
        {
            // Returns a new sorted copy built with the default string comparer, so callers that
            // change it do not touch the stored list.
            return _legendTextsList.OrderBy(lt => lt).ToList();
        }
        public bool SaveLegendTexts(string legendText)
        {
            bool result = false;
            // The document is re-read from disk rather than rebuilt from memory, and duplicates
            // are not checked here.
            var uRLDataUri = GetLegendTextFileUrl();
            var legendTextXDocument = OpenLegendTextFile(uRLDataUri);
            if (legendTextXDocument != null)
            {
                result = AddingLegendTextToXDocument(legendTextXDocument, legendText);
                if (result)
                {
                    var legendTextsSaveFileUrl = GetSaveLegendTextFileUrl();
                    legendTextXDocument.Save(legendTextsSaveFileUrl);
                    // The in-memory list changes only after Save returns; if Save throws, the
                    // exception propagates and the list is left as it was.
                    _legendTextsList.Add(legendText);
                    result = true;
                }
            }
            return result;
        }
        private string GetLegendTextFileUrl()
        {
            var legendTextFileUrl = Path.Combine(_legendTextURL, LEGEND_TEXT_FILE_NAME);
            return legendTextFileUrl;
        }
        /// <summary>
        /// This is the same path that GetLegendTextFileUrl reads, so a save overwrites the file
        /// that was loaded.
        /// </summary>
        private string GetSaveLegendTextFileUrl()
        {
            var legendTextFileUrl = Path.Combine(_legendTextURL, LEGEND_TEXT_FILE_NAME);
            return legendTextFileUrl;
        }
        #region Reading legendTexts file functions
        private bool ExtractEmbededResourceBaseFile(string baseFileName, string fileName)
        {
            var exectuteAsmbly = Assembly.GetCallingAssembly();
            using (var resourceStream = exectuteAsmbly.GetManifestResourceStream($"{LEGEND_TEXT_NAMESPACE}.{LEGEND_TEXT_RESOURCES_DIRECTORY}.{baseFileName}"))
            {
                using var resourceStreamReader = new BinaryReader(resourceStream!);
                using var fileStream = new FileStream(fileName, FileMode.OpenOrCreate);
                using var fileStreamWriter = new BinaryWriter(fileStream);
                // Reads the whole resource in one call, using its Length cast to int as the byte
                // count.
                fileStreamWriter.Write(resourceStreamReader.ReadBytes((int)resourceStream!.Length));
            }
            return true;
        }
        private bool ValidateLegendTextFile(string baseFileName, string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    XDocument.Load(fileName);
                    return true;
                }
                catch { return false; }
            }
            else
            {
                // A missing file is created from the embedded resource, and true is returned
                // without parsing the new copy.
                var result = ExtractEmbededResourceBaseFile(baseFileName, fileName);
                return result;
            }
        }
        private bool IsLegendTextFileFine()
        {
            var legendTextFileUrl = GetLegendTextFileUrl();
            var result = ValidateLegendTextFile(LEGEND_TEXT_FILE_NAME, legendTextFileUrl);
            return result;
        }
        private XDocument? OpenLegendTextFile(string legendTextURL)
        {
            var legendTextXDocument = XDocument.Load(legendTextURL);
            return legendTextXDocument;
        }
        private XNode? GetLegendTextsNode(XDocument legendTextsXDocument)
        {
            // Only the first LegendTexts element found anywhere in the document is used; any later
            // ones are ignored.
            var legendTextsNode = legendTextsXDocument.Descendants(LEGEND_TEXT_LEGENDTEXTS_XML_NODE).FirstOrDefault();
            return legendTextsNode;
        }
        private IEnumerable<XElement>? GetLegendTextNodes(XNode legendTextsNode)
        {
            // Descendants also returns LegendText elements nested at any depth below LegendTexts,
            // not just its direct children.
            var legendTextsListXDescendants = ((XElement)legendTextsNode).Descendants(LEGEND_TEXT_LEGENDTEXT_XML_NODE);
            return legendTextsListXDescendants;
        }
        private bool ReadLegendTextXDocument(XDocument legendTextsXDocument, IList<string> legendTextsList)
        {
            var legendTextsNode = GetLegendTextsNode(legendTextsXDocument);
            if (legendTextsNode != null)
            {
                var legendTextsListXDescendants = GetLegendTextNodes(legendTextsNode);

                if (legendTextsListXDescendants != null)
                {
                    foreach (var elementLegendText in legendTextsListXDescendants)
                    {
                        // Value joins all text inside the element, including the text of any child
                        // elements.
                        var legendText = elementLegendText.Value;
                        legendTextsList.Add(legendText);
                    }
                }
            }
            // Returns true even when there is no LegendTexts element; in that case nothing is
            // added.
            return true;
        }
        private bool ReadLegendTextFile()
        {
            bool result = false;
            // A fresh list keeps a repeated read from adding the entries a second time.
            _legendTextsList = new List<string>();
            var uRLDataUri = GetLegendTextFileUrl();
            var legendTextXDocument = OpenLegendTextFile(uRLDataUri);
            if (legendTextXDocument != null) result = ReadLegendTextXDocument(legendTextXDocument, _legendTextsList);
            return result;
        }
        private bool AddingLegendTextToXDocument(XDocument legendTextXDocument, string legendText)
        {
            var legendTextsNode = GetLegendTextsNode(legendTextXDocument);
            if (legendTextsNode != null)
            {
                var newElement = new XElement(LEGEND_TEXT_LEGENDTEXT_XML_NODE, legendText);
                ((XElement)legendTextsNode).Add(newElement);
            }
            // Returns true whether or not the LegendTexts element was found, so SaveLegendTexts
            // writes the file and adds to the list in either case.
            return true;
        }
        #endregion
    }
}

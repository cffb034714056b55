/*
 * Loads ammonia abbreviation entries from two XML files and lets callers list them, check for a
 * duplicate and append custom ones. The constructor first checks that both the standard file and
 * the custom file parse. It then reads standard entries followed by custom entries into one
 * in-memory list, and IsAbbreviationsReady tells whether that happened. The custom file is read
 * from the custom directory when it exists there and otherwise from the standard directory, but
 * saves always write to the custom directory. Saving appends an element to the loaded XML, writes
 * the file, and only then adds the entry to the list.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pipemarkers.Common;
using Pipemarkers.Standards.UsStandard;
using Pipemarkers.Standards.UsStandard.LocalizedResources;
using System.Threading;
using Pipemarkers.Standards;
using System;

namespace Pipemarkers.UsPipemarker
{
    public class PipingAmmoniaAbbreviationsDataAccess : IPipingAmmoniaAbbreviationsDataAccess
    {
        #region Constants

        /// <summary>
        /// The standard file name is only looked up in the standard directory; the custom file name
        /// below is used in both directories.
        /// </summary>
        const string PIPING_AMMONIA_ABBREVIATIONS_STANDARD_FILE = "StandardAbbreviations.xml";
        const string PIPING_AMMONIA_ABBREVIATIONS_CUSTOM_FILE = "CustomizedAbbreviations.xml";

        /// <summary>
        /// Element names for the XML layout: the first AmmoniaAbbreviations element anywhere in the
        /// document holds Abbreviation elements, each with Description, Initials and IsCustom
        /// children.
        /// </summary>
        const string PIPING_AMMONIA_ABBREVIATIONS_XML_NODE = "AmmoniaAbbreviations";
        const string PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_XML_NODE = "Abbreviation";
        const string PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_DESCRIPTION_XML_NODE = "Description";
        const string PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_INITIALS_XML_NODE = "Initials";
        const string PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_ISCUSTOM_XML_NODE = "IsCustom";

        #endregion

        #region Members

        /// <summary>
        /// Created only by the parameterless ReadPipingAmmoniaAbbreviations, so it stays null when
        /// the constructor's file check fails; callers should test IsAbbreviationsReady before
        /// using the public methods.
        /// </summary>
        IList<PipingAmmoniaAbbreviation> pipingAmmoniaAbbreviations;     
        /// <summary>
        /// Directory of the standard file and of the fallback custom file;
        /// BaseCustomAmmoniaAbbreviationURL is where the custom file is looked for first and where
        /// saves are written.
        /// </summary>
        private string BaseStandardAmmoniaAbbreviationURL = string.Empty;
        private string BaseCustomAmmoniaAbbreviationURL = string.Empty;
        #endregion
        
        #region Properties

        public bool IsAbbreviationsReady { get; private set; }

        #endregion

        #region Construction

        public PipingAmmoniaAbbreviationsDataAccess(string baseStandardAmmoniaAbbreviationURL, string baseCustomAmmoniaAbbreviationURL)
        {
            IsAbbreviationsReady = false;            
            this.BaseStandardAmmoniaAbbreviationURL = baseStandardAmmoniaAbbreviationURL;
            this.BaseCustomAmmoniaAbbreviationURL = baseCustomAmmoniaAbbreviationURL;
            // Both files are parsed once here and again while reading; if either fails to load,
            // the list is left unset and IsAbbreviationsReady stays false.
            var fileAbbreviationsAreFine = FileAbbreviationsAreFine();
            if (fileAbbreviationsAreFine)
            {                
                ReadPipingAmmoniaAbbreviations();
                IsAbbreviationsReady = true;
            }
        }

        #endregion

        #region Public Methods

        public IList<PipingAmmoniaAbbreviation> GetAmmoniaAbbreviations()
        {
            // Returns a new sorted copy, so callers can't reorder the stored list; ordering uses
            // the default culture-aware string comparison on Initials.
            return pipingAmmoniaAbbreviations.OrderBy(aa => aa.Initials).ToList();
        }

        /// <summary>
        /// No duplicate check is made here; ExistAmmoniaAbbreviation is the separate
        /// case-insensitive test. The first save reads the standard directory's custom file and
        /// writes the result into the custom directory, so later saves build on that copy.
        /// </summary>
        public bool SaveAmmoniaAbbreviation(PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation)
        {
            var pipingAmmoniaAbbreviationResult = false;
            var openAmmoniaAbbreviationFileUrl = GetOpenCustomAmmoniaAbbreviationFileUrl();
            var pipingAmmoniaAbbreviationsDataDoc = OpenFileAbbreviations(openAmmoniaAbbreviationFileUrl);            
            if (pipingAmmoniaAbbreviationsDataDoc != null)
            {             
                pipingAmmoniaAbbreviationResult = AddingPipingAmmoniaAbbreviationToXDocument(pipingAmmoniaAbbreviationsDataDoc, pipingAmmoniaAbbreviation);
                if (pipingAmmoniaAbbreviationResult)
                {
                    var saveAmmoniaAbbreviationFileUrl = GetSaveCustomAmmoniaAbbreviationFileUrl();
                    // The in-memory list is only extended after the file write succeeds; if Save
                    // throws, the exception propagates and the list is unchanged.
                    pipingAmmoniaAbbreviationsDataDoc.Save(saveAmmoniaAbbreviationFileUrl);                                      
                    pipingAmmoniaAbbreviations.Add(pipingAmmoniaAbbreviation);  
                    pipingAmmoniaAbbreviationResult = true;
                }
            }

            return pipingAmmoniaAbbreviationResult;
        }

        public bool ExistAmmoniaAbbreviation(PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation)
        {
            // Matches on Initials only, ordinal and case-insensitive, e.g. "NH3" matches "nh3".
            // Standard entries hold their localized initials, so the test is against the text
            // loaded for the UI culture at construction.
            var pipingAmmoniaAbbreviationExist = pipingAmmoniaAbbreviations.Any(aa => string.Equals(aa.Initials, pipingAmmoniaAbbreviation.Initials, StringComparison.OrdinalIgnoreCase));
            return pipingAmmoniaAbbreviationExist;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Succeeds only if the file loads as well-formed XML; the element layout isn't checked,
        /// and any load exception becomes false.
        /// </summary>
        private bool ValidateFileAbbreviations(string ammoniaAbbreviationDataURL)
        {
            try
            {
                var pipingAmmoniaAbbreviationDataDoc = XDocument.Load(ammoniaAbbreviationDataURL);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GetStandardAmmoniaAbbreviationFileUrl()
        {
            var ammoniaAbbreviationStandardFileUrl = Path.Combine(this.BaseStandardAmmoniaAbbreviationURL, PIPING_AMMONIA_ABBREVIATIONS_STANDARD_FILE);
            return ammoniaAbbreviationStandardFileUrl;
        }

        /// <summary>
        /// Prefers the custom directory's file and falls back to the same file name in the standard
        /// directory when it is missing there.
        /// </summary>
        private string GetOpenCustomAmmoniaAbbreviationFileUrl()
        {
            var ammoniaAbbreviationCustomFileUrl = GetSaveCustomAmmoniaAbbreviationFileUrl();
            if (!File.Exists(ammoniaAbbreviationCustomFileUrl))
            {
                ammoniaAbbreviationCustomFileUrl = Path.Combine(this.BaseStandardAmmoniaAbbreviationURL, PIPING_AMMONIA_ABBREVIATIONS_CUSTOM_FILE);                
            }
            return ammoniaAbbreviationCustomFileUrl;
        }

        private string GetSaveCustomAmmoniaAbbreviationFileUrl()
        {
            var ammoniaAbbreviationCustomFileUrl = Path.Combine(this.BaseCustomAmmoniaAbbreviationURL, PIPING_AMMONIA_ABBREVIATIONS_CUSTOM_FILE);
            return ammoniaAbbreviationCustomFileUrl;
        }

        /// <summary>
        /// Any failure to load, such as a missing or malformed file, yields null, which every
        /// caller checks before use.
        /// </summary>
        private XDocument OpenFileAbbreviations(string ammoniaAbbreviationDataURL)
        {
            try
            {               
                var pipingAmmoniaAbbreviationDataDoc = XDocument.Load(ammoniaAbbreviationDataURL);
                return pipingAmmoniaAbbreviationDataDoc;
            }
            catch
            {
                return null;
            }
        }

        private bool FileAbbreviationsAreFine()
        {
            var ammoniaAbbreviationStandardFileUrl = GetStandardAmmoniaAbbreviationFileUrl();
            var ammoniaAbbreviationStandardFileAreFine = ValidateFileAbbreviations(ammoniaAbbreviationStandardFileUrl);      
            var ammoniaAbbreviationCustomFileUrl = GetOpenCustomAmmoniaAbbreviationFileUrl();
            var ammoniaAbbreviationCustomFileAreFine = ValidateFileAbbreviations(ammoniaAbbreviationCustomFileUrl);
            // The non-short-circuit & makes both files get loaded even when the first one fails.
            return ammoniaAbbreviationStandardFileAreFine & ammoniaAbbreviationCustomFileAreFine;
        }
     
        private XNode GetAmmoniaAbbreviationsNode(XDocument pipingAmmoniaAbbreviationsDataDoc)
        {
            XNode pipingAmmoniaAbbreviationsNode = pipingAmmoniaAbbreviationsDataDoc.Descendants(PIPING_AMMONIA_ABBREVIATIONS_XML_NODE).FirstOrDefault();              
            return pipingAmmoniaAbbreviationsNode;
        }

        private IEnumerable<XElement> GetAmmoniaAbbreviationsNodes(XNode pipingAmmoniaAbbreviationsNode)
        {
            IEnumerable<XElement> pipingAmmoniaAbbreviationsNodes = ((XElement)pipingAmmoniaAbbreviationsNode).Descendants(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_XML_NODE);
            return pipingAmmoniaAbbreviationsNodes;
        }

        /// <summary>
        /// Boolean.TryParse ignores case and surrounding whitespace, so "True" and " false " parse;
        /// anything else, including empty text, gives false.
        /// </summary>
        private bool GetBoolFromString(string boolString)
        {
            bool boolData = false;
            Boolean.TryParse(boolString, out boolData);
            return boolData;
        }

        /// <summary>
        /// Only values containing "StringResource" (case-sensitive) go through the
        /// AmmoniaAbbreviations resources for the current UI culture; other text is returned
        /// unchanged. The result is fixed when the list is read.
        /// </summary>
        private string GetCurrentDescriptionLocalization(string resourceKey)
        {
            var localString = resourceKey;
            if (localString.Contains("StringResource"))
            {
                localString = LocalizeResourcesHelper.Localize(localString, AmmoniaAbbreviations.ResourceManager, Thread.CurrentThread.CurrentUICulture);
            }
            return localString;
        }

        /// <summary>
        /// Descendants are used, so Abbreviation elements nested at any depth under the first
        /// AmmoniaAbbreviations element count. Each one must have Description, Initials and
        /// IsCustom children, because Element returns null for a missing child and reading its
        /// Value then throws. Always returns true.
        /// </summary>
        private bool ReadPipingAmmoniaAbbreviations(XDocument pipingAmmoniaAbbreviationsDataDoc)
        {
            XNode pipingAmmoniaAbbreviationsNode = GetAmmoniaAbbreviationsNode(pipingAmmoniaAbbreviationsDataDoc);
            if (pipingAmmoniaAbbreviationsNode != null)
            {
                IEnumerable<XElement> pipingAmmoniaAbbreviationsNodes = GetAmmoniaAbbreviationsNodes(pipingAmmoniaAbbreviationsNode);
                if (pipingAmmoniaAbbreviationsNodes != null)
                {
                    foreach (XElement pipingAmmoniaAbbreviationNode in pipingAmmoniaAbbreviationsNodes)
                    {
                        var descriptionString = pipingAmmoniaAbbreviationNode.Element(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_DESCRIPTION_XML_NODE).Value;
                        var initialsString = pipingAmmoniaAbbreviationNode.Element(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_INITIALS_XML_NODE).Value;
                        var isCustomString = GetBoolFromString(pipingAmmoniaAbbreviationNode.Element(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_ISCUSTOM_XML_NODE).Value);
                        // Only standard entries are localized; custom entries keep the text that
                        // was saved.
                        if(!isCustomString)
                        {
                            initialsString = GetCurrentDescriptionLocalization(initialsString);
                            descriptionString = GetCurrentDescriptionLocalization(descriptionString);
                        }
                        PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation = new PipingAmmoniaAbbreviation(descriptionString, initialsString, isCustomString);
                        pipingAmmoniaAbbreviations.Add(pipingAmmoniaAbbreviation);
                    }
                }
            }
            return true;         
        }

        /// <summary>
        /// Rebuilds the list from scratch with standard entries first, then custom ones, and keeps
        /// every entry even when initials repeat across files. The constructor ignores the result.
        /// </summary>
        private bool ReadPipingAmmoniaAbbreviations()
        {
            bool pipingAmmoniaAbbreviationResult = false;
            var pipingAmmoniaAbbreviationResultCustom = false;
            pipingAmmoniaAbbreviations = new List<PipingAmmoniaAbbreviation>();    
            var ammoniaAbbreviationStandardFileUrl = GetStandardAmmoniaAbbreviationFileUrl();
            var pipingAmmoniaAbbreviationStandardDataDoc = OpenFileAbbreviations(ammoniaAbbreviationStandardFileUrl); 
            if (pipingAmmoniaAbbreviationStandardDataDoc != null)
            {
                pipingAmmoniaAbbreviationResult = ReadPipingAmmoniaAbbreviations(pipingAmmoniaAbbreviationStandardDataDoc);
            }       
            var ammoniaAbbreviationCustomFileUrl = GetOpenCustomAmmoniaAbbreviationFileUrl();
            var pipingAmmoniaAbbreviationCustomDataDoc = OpenFileAbbreviations(ammoniaAbbreviationCustomFileUrl);
            if (pipingAmmoniaAbbreviationCustomDataDoc != null)
            {
                pipingAmmoniaAbbreviationResultCustom = ReadPipingAmmoniaAbbreviations(pipingAmmoniaAbbreviationCustomDataDoc);
            }      
            return pipingAmmoniaAbbreviationResult & pipingAmmoniaAbbreviationResultCustom;
        }

        /// <summary>
        /// IsCustom is written with bool.ToString, giving "True" or "False", which
        /// GetBoolFromString reads back. When the document has no AmmoniaAbbreviations element
        /// nothing is appended, yet true is still returned and the caller goes on to save.
        /// </summary>
        private bool AddingPipingAmmoniaAbbreviationToXDocument(XDocument pipingAmmoniaAbbreviationsDataDoc, PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation)
        {
            XNode pipingAmmoniaAbbreviationsNode = GetAmmoniaAbbreviationsNode(pipingAmmoniaAbbreviationsDataDoc);
            if (pipingAmmoniaAbbreviationsNode != null)
            {
                var pipingAmmonidAbbreviation = new XElement(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_XML_NODE
                                        , new XElement(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_DESCRIPTION_XML_NODE, pipingAmmoniaAbbreviation.Description)
                                        , new XElement(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_INITIALS_XML_NODE, pipingAmmoniaAbbreviation.Initials)
                                        , new XElement(PIPING_AMMONIA_ABBREVIATIONS_ABBREVIATION_ISCUSTOM_XML_NODE, pipingAmmoniaAbbreviation.IsCustom.ToString()));
                ((XElement)pipingAmmoniaAbbreviationsNode).Add(pipingAmmonidAbbreviation);
            }
            return true;
        }

        #endregion      
    }
}

/*
 * Loads pipe-marker layout data from an XML stream into a US and a European color-norm standard,
 * plus a default US classification, and then answers lookups against them. The constructor takes
 * the document parsed by the base class, or loads the stream itself. For each standard it finds
 * the standard's node and parses its dimension and rollform-dimension elements with en-US number
 * formatting. It also builds that standard's classifications, each with its chemicals and its
 * ribbon and tape color norms. If loading fails, the message goes out through validationError and
 * the three properties stay null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Pipemarkers.PipemarkerDataAccessLayer;

namespace Pipemarkers.ArrowTape
{
    public class SymbolArrowmarkerDataAccessLayer : PipemarkerXmlDataAccessBase, ISymbolArrowMarkerDataAccess
    {


        /// <summary>
        /// Built from every DefaultClassification element under the US standard node, with its
        /// category fixed to "Other".
        /// </summary>
        public SymbolArrowmarkerClassification DefaultUSSymbolArrowmarkerClassification { get; private set; }

        public SymbolArrowmarkerColorNormStandard USColorNormStandard { get; private set; }

        public SymbolArrowmarkerColorNormStandard EuropeanColorNormStandard { get; private set; }

        public SymbolArrowmarkerDataAccessLayer(Stream symbolarrowmarkerData, out string validationError) : base(symbolarrowmarkerData, out validationError)
        {
            XDocument symbolarrowmarkerDataDoc;
            try
            {
                // The base constructor has already read the stream; a document it could not read
                // is read again here so that the error is reported.
                symbolarrowmarkerDataDoc = PipemarkerDocument ?? XDocument.Load(symbolarrowmarkerData);
                // Replaces any message the base constructor wrote to validationError, so a
                // successful load always reports an empty string.
                validationError = string.Empty;
            }
            catch (Exception e)
            {
                validationError = e.Message;
                // Returning here leaves all three properties null, so callers must check
                // validationError before using them.
                return;
            }

            // The strings select the standard's node in the document, while the enum value is only
            // stored as the layout standard.
            USColorNormStandard = GetSymbolArrowmarkerColorNormStandard(symbolarrowmarkerDataDoc, "US", SymbolArrowmarkerStandard.US);
            EuropeanColorNormStandard = GetSymbolArrowmarkerColorNormStandard(symbolarrowmarkerDataDoc, "European", SymbolArrowmarkerStandard.EuropeanHSID);
            // Overwrites the European pipe contents with the chemicals that GetChemicals gives for
            // the whole document rather than for the European node.
            EuropeanColorNormStandard.PipeContents = GetChemicals(symbolarrowmarkerDataDoc);

            var usSymbolarrowmarkerStandardNode = GetStandardNode(symbolarrowmarkerDataDoc, "US");
            DefaultUSSymbolArrowmarkerClassification = GetDefaultSymbolArrowmarkerClassification(usSymbolarrowmarkerStandardNode);
        }

        public SymbolArrowmarkerColorNormStandard GetSymbolArrowmarkerColorNormStandard(XDocument symbolarrowmarkerDataDoc, string standardName, SymbolArrowmarkerStandard layoutStandard)
        {
            var symbolarrowmarkerStandardNode = GetStandardNode(symbolarrowmarkerDataDoc, standardName);

            var standardDimensions = GetStandardSymbolArrowmarkerDimensions(symbolarrowmarkerStandardNode);
            var rollformDimensions = GetRollformSymbolArrowmarkerDimensions(symbolarrowmarkerStandardNode);
            var symbolarrowmarkerClassifications = GetSymbolArrowmarkerClassifications(symbolarrowmarkerStandardNode);

            return new SymbolArrowmarkerColorNormStandard(layoutStandard, standardDimensions, rollformDimensions, symbolarrowmarkerClassifications);
        }

        /// <summary>
        /// Keeps every dimension whose marker width fits the media, inclusive and in document
        /// order. For example, media width 2.0 keeps widths 1.5 and 2.0 but drops 2.25. It returns
        /// an empty list when nothing fits.
        /// </summary>
        public List<StandardSymbolArrowmarkerDimension> GetSymbolArrowmarkerDimensionsByMediaWidth(double mediaWidth, SymbolArrowmarkerColorNormStandard symbolarrowmarkerStandard)
        {
            var qDimension = from dimension in symbolarrowmarkerStandard.StandardDimensions
                             where dimension.SymbolArrowmarkerWidth <= mediaWidth
                             select dimension;
            return qDimension.ToList();
        }

        /// <summary>
        /// Compares names with ordinal, case-sensitive equality and returns the first
        /// classification, in list order, that lists the chemical. Both breaks stop the search at
        /// that first match, and the result is null when no classification lists it.
        /// </summary>
        public SymbolArrowmarkerClassification? GetClasificationFromChemicalName(string chemicalName, SymbolArrowmarkerColorNormStandard symbolarrowmarkerStandard)
        {
            SymbolArrowmarkerClassification? classification = null;
            foreach (var symbolarrowmarkerClassification in symbolarrowmarkerStandard.Classifications)
            {
                foreach (var pipeContent in symbolarrowmarkerClassification.PipeContents)
                {
                    if (chemicalName == pipeContent)
                    {
                        if (classification == null)
                        {
                            classification = symbolarrowmarkerClassification;
                            break;
                        }
                    }
                }
                if (classification != null)
                    break;
            }
            return classification;
        }

        /// <summary>
        /// Descendants matches Dimension elements at any depth below the standard node. A missing
        /// child element throws NullReferenceException and a malformed number throws
        /// FormatException.
        /// </summary>
        private static List<StandardSymbolArrowmarkerDimension> GetStandardSymbolArrowmarkerDimensions(XElement standardNode)
        {
            return standardNode
                .Descendants("Dimension")
                .Select(d => new StandardSymbolArrowmarkerDimension(
                    d.Element("PipeDiameter").Value,
                    double.Parse(d.Element("SymbolArrowmarkerWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                    double.Parse(d.Element("SymbolArrowmarkerMediaWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                    double.Parse(d.Element("Length").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                    double.Parse(d.Element("TextHeight").Value, CultureInfo.CreateSpecificCulture("En-Us"))
                 )).ToList();
        }

        /// <summary>
        /// Parses the same way as the standard dimensions but reads only width, media width and
        /// text height, so any pipe diameter or length in these elements is ignored.
        /// </summary>
        private static List<RollformSymbolArrowmarkerDimension> GetRollformSymbolArrowmarkerDimensions(XElement standardNode)
        {
            return standardNode
                .Descendants("RollformDimension")
                .Select(d => new RollformSymbolArrowmarkerDimension(
                    double.Parse(d.Element("SymbolArrowmarkerWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                    double.Parse(d.Element("SymbolArrowmarkerMediaWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                    double.Parse(d.Element("TextHeight").Value, CultureInfo.CreateSpecificCulture("En-Us"))
                 )).ToList();
        }

        private static List<SymbolArrowmarkerClassification> GetSymbolArrowmarkerClassifications(XElement standardNode)
        {
            var symbolarrowmarkerClassifications = new List<SymbolArrowmarkerClassification>();

            var classifications = standardNode.Descendants("Classification");
            foreach (var classification in classifications)
            {
                var chemicals = GetChemicals(classification);
                // The category comes from the Category attribute of the PipeContents child, and a
                // classification without either one throws.
                var category = classification.Element("PipeContents").Attribute("Category").Value;

                // Wrapping the single element in a list lets the same reader serve both
                // Classification and DefaultClassification elements, and it limits the color norms
                // to those inside this classification.
                var colorNorms = GetSymbolArrowmarkerColorNorms(new List<XElement>() { classification });

                symbolarrowmarkerClassifications.Add(new SymbolArrowmarkerClassification(category,
                                                                     chemicals,
                                                                     colorNorms));
            }
            return symbolarrowmarkerClassifications;
        }

        private static List<SymbolArrowmarkerColorNorm> GetSymbolArrowmarkerColorNorms(IEnumerable<XElement> classifications)
        {
            // Descendants over a sequence gathers ColorNorm elements under each element in it, in
            // order.
            var colorNorms = classifications.Descendants("ColorNorm");
            var symbolarrowmarkerColorNorms = new List<SymbolArrowmarkerColorNorm>();
            foreach (var colorNorm in colorNorms)
            {
                var name = colorNorm.Attribute("Name").Value;
                // The ribbon and tape colors both go through the base class's RGB-string parser,
                // while their names are stored as plain text.
                var ribbonColor = GetColorFromRgbString(colorNorm.Element("RibbonColor").Value);
                var ribbonColorName = colorNorm.Element("RibbonColorName").Value;

                var tapeColor = GetColorFromRgbString(colorNorm.Element("TapeColor").Value);
                var tapeColorName = colorNorm.Element("TapeColorName").Value;

                var colorScheme = new SymbolArrowmarkerColorScheme(ribbonColor, ribbonColorName, tapeColor, tapeColorName);

                symbolarrowmarkerColorNorms.Add(new SymbolArrowmarkerColorNorm(name, colorScheme));
            }

            return symbolarrowmarkerColorNorms;
        }

        private static SymbolArrowmarkerClassification GetDefaultSymbolArrowmarkerClassification(XElement standardNode)
        {
            // Color norms come from every DefaultClassification below the US node. Pipe contents
            // come from GetChemicals over the whole standard node, not from those elements.
            var defaultClassifications = standardNode.Descendants("DefaultClassification");
            var symbolarrowmarkerClassification = new SymbolArrowmarkerClassification()
            {
                ColorNorms = GetSymbolArrowmarkerColorNorms(defaultClassifications),
                PipeContents = GetChemicals(standardNode),
                ContentsCategory = "Other"
            };


            return symbolarrowmarkerClassification;
        }

        /// <summary>
        /// Collects the Name attribute of every ColorNorm in the document and drops duplicates,
        /// keeping first-occurrence order.
        /// </summary>
        private static List<string> GetColorNormStandardNames(XDocument symbolarrowmarkerDataDoc)
        {
            var colorNorms = symbolarrowmarkerDataDoc.Descendants("ColorNorm");
            var standardNames = colorNorms.Select(c => c.Attribute("Name").Value).Distinct().ToList();

            return standardNames;
        }

        private static string AppendPath(string fileName)
        {
            var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Gets the directory part by removing the manifest module's file name from the
            // executing assembly's location string, then joins fileName onto it.
            var dir = currentAssembly.Location.Replace(currentAssembly.ManifestModule.Name, "");

            return Path.Combine(dir, fileName);
        }
    }
}

/*
 * Loads a pipemarker XML document and builds, for one national standard, its dimensions, rollform
 * dimensions and classifications with their color norms, plus the chemicals and signal words found
 * anywhere in the document. The three-argument constructor runs the whole load in order: it maps
 * the enum to a NationalStandard name, parses that node, then attaches the document-wide lists.
 * The chemical lookups return the first classification, in list order, whose pipe contents hold
 * the exact name, or null. Numbers are read with en-US rules and colors as "R,G,B" text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public class PipemarkerDataAccessLayer : PipemarkerXmlDataAccessBase, IPipeMarkerDataAccess
    {
        /// <summary>
        /// Static, so it is shared by every instance. GetPipemarkerColorNorms reads it to drop UK
        /// norms without an Id, so it holds the standard of the last constructor call that got a
        /// document.
        /// </summary>
        private static PipemarkerStandard _standard;

        public PipemarkerColorNormStandard ColorNormStandard { get; protected set; }

        public PipemarkerDataAccessLayer(PipemarkerStandard standard, Stream pipemarkerData, out string validationError)
            : base(pipemarkerData, out validationError)
        {
            // A document that could not be read is left to the caller, who gets the error.
            if (PipemarkerDocument == null) return;
            // Set before parsing because the color-norm reader consults it. PipeContents and
            // SignalWords below come from the whole document, not only from the chosen standard's
            // node.
            _standard = standard;
            string standardXmlString = GetStandardXmlStringFromStandard(standard);
            ColorNormStandard = GetPipemarkerColorNormStandard(PipemarkerDocument, standardXmlString, standard);
            ColorNormStandard.PipeContents = GetChemicals(PipemarkerDocument);
            ColorNormStandard.SignalWords = GetSignalWords(PipemarkerDocument);
        }

        /// <summary>
        /// Loads the document only and leaves ColorNormStandard unset, which the two instance-based
        /// lookups below rely on.
        /// </summary>
        public PipemarkerDataAccessLayer(Stream pipemarkerData, out string validationError)
            : base(pipemarkerData, out validationError) { }

        /// <summary>
        /// If no NationalStandard node has the given name, the node is null and the dimension
        /// readers then throw.
        /// </summary>
        public PipemarkerColorNormStandard GetPipemarkerColorNormStandard(XDocument pipemarkerDataDoc, string standardName, PipemarkerStandard layoutStandard)
        {
            var standardNode = GetStandardNode(pipemarkerDataDoc, standardName);

            return new PipemarkerColorNormStandard(layoutStandard,
                                                   GetStandardPipemarkerDimensions(standardNode),
                                                   GetRollformPipemarkerDimensions(standardNode),
                                                   GetPipemarkerClassifications(standardNode));
        }

        /// <summary>
        /// Keeps the dimensions whose PipemarkerWidth (not media width) is at most mediaWidth, in
        /// list order. Example: widths 50, 100 and 150 with mediaWidth 100 keep the first two.
        /// </summary>
        public List<StandardPipemarkerDimension> GetPipemarkerDimensionsByMediaWidth(double mediaWidth, PipemarkerColorNormStandard pipemarkerStandard)
        {
            IEnumerable<StandardPipemarkerDimension> query = from d in pipemarkerStandard.StandardDimensions
                                                             where d.PipemarkerWidth <= mediaWidth
                                                             select d;

            return query.ToList();
        }

        /// <summary>
        /// The inner break ends the content scan at the first exact, case-sensitive match, and the
        /// outer check then stops the classification loop.
        /// </summary>
        public PipemarkerClassification GetClasificationFromChemicalName(string chemicalName, PipemarkerColorNormStandard pipemarkerStandard)
        {
            PipemarkerClassification classification = null;

            foreach (var c in pipemarkerStandard.Classifications)
            {
                foreach (var pipeContent in c.PipeContents)
                {
                    if (chemicalName == pipeContent)
                    {
                        if (classification == null)
                        {
                            classification = c;
                            break;
                        }
                    }
                }

                if (classification != null)
                {
                    break;
                }
            }

            return classification;
        }

        /// <summary>
        /// A classification counts only if one of its color norms is named exactly standard; the
        /// result is null when none matches.
        /// </summary>
        public PipemarkerClassification GetClasificationFromChemicalName(string chemicalName, string standard)
        {
            return (from c in ColorNormStandard.Classifications
                    from pipeContent in c.PipeContents
                    where chemicalName == pipeContent && c.ColorNorms.Exists(item => item.Name == standard)
                    select c).FirstOrDefault();
        }

        public PipemarkerClassification GetClasificationFromChemicalName(string chemicalName)
        {
            foreach (PipemarkerClassification c in ColorNormStandard.Classifications)
            {
                foreach (var pipeContent in c.PipeContents)
                {
                    if (chemicalName == pipeContent)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates one dimension per Dimension element at any depth. PipeDiameter stays as text,
        /// and "12.5" parses as 12.5 on any machine; a missing child element throws.
        /// </summary>
        private static List<StandardPipemarkerDimension> GetStandardPipemarkerDimensions(XElement standardNode)
        {
            return standardNode.Descendants("Dimension").Select(d => new StandardPipemarkerDimension(d.Element("PipeDiameter").Value,
                                                                        Double.Parse(d.Element("PipemarkerWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                                                                        Double.Parse(d.Element("PipemarkerMediaWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                                                                        Double.Parse(d.Element("Length").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                                                                        Double.Parse(d.Element("TextHeight").Value, CultureInfo.CreateSpecificCulture("En-Us"))))
                                                    .ToList();
        }

        private static List<RollformPipemarkerDimension> GetRollformPipemarkerDimensions(XElement standardNode)
        {
            return standardNode.Descendants("RollformDimension").Select(d => new RollformPipemarkerDimension(Double.Parse(d.Element("PipemarkerWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                                                                                       Double.Parse(d.Element("PipemarkerMediaWidth").Value, CultureInfo.CreateSpecificCulture("En-Us")),
                                                                                       Double.Parse(d.Element("TextHeight").Value, CultureInfo.CreateSpecificCulture("En-Us"))))
                                                      .ToList();
        }

        /// <summary>
        /// Chemicals are every non-empty Chemical below the classification. The category comes from
        /// the Category attribute of its PipeContents child, and the color norms come only from
        /// ColorNorm elements inside this classification.
        /// </summary>
        private static List<PipemarkerClassification> GetPipemarkerClassifications(XElement standardNode)
        {
            var clasifications = new List<PipemarkerClassification>();
            var classificationNodes = standardNode.Descendants("Classification");
            foreach (var classificationNode in classificationNodes)
            {
                var pipeContents = GetChemicals(classificationNode);
                var pipeContentsCategory = classificationNode.Element("PipeContents").Attribute("Category").Value;
                var colorNorms = GetPipemarkerColorNorms(new[] { classificationNode });
                clasifications.Add(new PipemarkerClassification(pipeContentsCategory, pipeContents, colorNorms));
            }

            return clasifications;
        }

        protected static List<PipemarkerColorNorm> GetPipemarkerColorNorms(IEnumerable<XElement> classifications)
        {
            var colorStandardNodes = classifications.Descendants("ColorNorm");
            var colorNorms = new List<PipemarkerColorNorm>();

            foreach (XElement colorStandardNode in colorStandardNodes)
            {
                var colorNormName = colorStandardNode.Attribute("Name").Value;
                var requireMultiColorPrinterNode = colorStandardNode.Element("RequireMultiColorPrinter");
                // Optional; it is false when missing or when it is not a boolean.
                var requireMultiColorPrinter = requireMultiColorPrinterNode != null && GetBoolFromString(requireMultiColorPrinterNode.Value);
                var id = colorStandardNode.Attribute("Id")?.Value;

                // UK norms need an Id; the others keep going even without one.
                if (_standard == PipemarkerStandard.UK && string.IsNullOrEmpty(id))
                {
                    continue;
                }

                // The result is ignored, so a missing or malformed Id leaves Guid.Empty.
                Guid.TryParse(id, out var colorNormId);

                // RibbonColor, RibbonColorName, TapeColor and TapeColorName must all be present.
                var ribbonColor = GetColorFromRgbString(colorStandardNode.Element("RibbonColor").Value);
                var ribbonColorName = colorStandardNode.Element("RibbonColorName").Value;
                var tapeColor = GetColorFromRgbString(colorStandardNode.Element("TapeColor").Value);
                var tapeColorName = colorStandardNode.Element("TapeColorName").Value;
                var colorScheme = new PipemarkerColorScheme(ribbonColor, ribbonColorName, tapeColor, tapeColorName);
                colorNorms.Add(new PipemarkerColorNorm(colorNormId, colorNormName, colorScheme, requireMultiColorPrinter));
            }

            return colorNorms;
        }

        /// <summary>
        /// Returns non-empty SignWordContents values in document order, keeping duplicates.
        /// </summary>
        private static List<string> GetSignalWords(XContainer pipemarkerDataDoc)
        {
            IEnumerable<string> query = from signword in pipemarkerDataDoc.Descendants("SignWordContents")
                                        where !string.IsNullOrEmpty(signword.Value)
                                        select signword.Value;

            return query.ToList();
        }

        /// <summary>
        /// Builds an "Other" classification from the DefaultClassification elements' color norms,
        /// with every chemical under the standard node as its contents.
        /// </summary>
        private static PipemarkerClassification GetDefaultPipemarkerClassification(XElement standardNode)
        {
            var defaultClassification = standardNode.Descendants("DefaultClassification");
            return new PipemarkerClassification
            {
                ColorNorms = GetPipemarkerColorNorms(defaultClassification),
                PipeContents = GetChemicals(standardNode),
                ContentsCategory = "Other"
            };
        }

        /// <summary>
        /// Hides the base method of the same body. For example, "0,128,255" gives an opaque color
        /// with R 0, G 128 and B 255. A part outside 0–255, or fewer than three parts, throws.
        /// </summary>
        private static Color GetColorFromRgbString(string rgbString)
        {
            var rgbSubString = rgbString.Split(',');
            var red = Convert.ToByte(rgbSubString[0], CultureInfo.InvariantCulture);
            var green = Convert.ToByte(rgbSubString[1], CultureInfo.InvariantCulture);
            var blue = Convert.ToByte(rgbSubString[2], CultureInfo.InvariantCulture);

            return Color.FromArgb(255, red, green, blue);
        }

        /// <summary>
        /// Maps the enum to a NationalStandard Name attribute. EuropeanHSID and EuropeanCLP share
        /// "European", and any other value gives an empty string.
        /// </summary>
        private static string GetStandardXmlStringFromStandard(PipemarkerStandard standard)
        {
            switch (standard)
            {
                case PipemarkerStandard.US:
                    return "US";
                case PipemarkerStandard.UK:
                    return "British";
                case PipemarkerStandard.EuropeanHSID:
                case PipemarkerStandard.EuropeanCLP:
                    return "European";
                case PipemarkerStandard.Australian:
                    return "Australian";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// bool.TryParse ignores case, so "True" and "true" both give true; anything else, null
        /// included, gives false.
        /// </summary>
        private static bool GetBoolFromString(string boolString)
        {
            bool booleanValue;

            bool.TryParse(boolString, out booleanValue);

            return booleanValue;
        }
    }
}

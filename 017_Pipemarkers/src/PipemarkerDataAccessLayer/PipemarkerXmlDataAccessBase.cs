/*
 * Base for the XML data loaders. It loads the document once in the constructor and offers static
 * helpers that find a national standard node, collect chemical names and parse colors. Derived
 * constructors must check PipemarkerDocument for null before using it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public class PipemarkerXmlDataAccessBase
    {
        protected XDocument PipemarkerDocument { get; set; }

        /// <summary>
        /// Any load exception is caught: its message becomes validationError and PipemarkerDocument
        /// stays null. On success the error is an empty string.
        /// </summary>
        public PipemarkerXmlDataAccessBase(Stream pipemarkerData, out string validationError)
        {
            try
            {
                PipemarkerDocument = XDocument.Load(pipemarkerData);
                validationError = string.Empty;
            }
            catch (System.Exception ex)
            {
                validationError = ex.Message;
            }
        }

        /// <summary>
        /// Returns the first NationalStandard at any depth whose Name equals standardName, or null.
        /// A node without a Name attribute that is checked before the match throws.
        /// </summary>
        protected static XElement GetStandardNode(XDocument pipemarkerDataDoc, string standardName)
        {
            return pipemarkerDataDoc.Descendants("NationalStandard").FirstOrDefault(s => s.Attribute("Name").Value == standardName);
        }

        /// <summary>
        /// Returns non-empty Chemical values at any depth, in document order, keeping duplicates.
        /// </summary>
        protected static List<string> GetChemicals(XContainer pipemarkerDataDoc)
        {
            IEnumerable<string> query = from chemical in pipemarkerDataDoc.Descendants("Chemical")
                                        where !string.IsNullOrEmpty(chemical.Value)
                                        select chemical.Value;

            return query.ToList();
        }

        protected static Color GetColorFromRgbString(string rgbString)
        {
            var rgbSubString = rgbString.Split(',');
            var red = System.Convert.ToByte(rgbSubString[0], CultureInfo.InvariantCulture);
            var green = System.Convert.ToByte(rgbSubString[1], CultureInfo.InvariantCulture);
            var blue = System.Convert.ToByte(rgbSubString[2], CultureInfo.InvariantCulture);

            return Color.FromArgb(255, red, green, blue);
        }
    }
}

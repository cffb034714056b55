/*
 * Maps the attributes of one XML root element to the entity names of pipemarker layout parts, such
 * as arrows, legend lines, images and the frame. DeserializePipemarkerEntitiesNames builds an
 * instance by reading an XML document embedded in this assembly.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Pipemarkers
{
    /// <summary>
    /// The root element name and namespace must match the embedded document, or
    /// XmlSerializer.Deserialize throws InvalidOperationException.
    /// </summary>
    [XmlRoot("PipemarkerEntitiesNames", Namespace = DefaultXmlNamespace)]
    public class PipemarkerEntitiesNames
    {
        public const string DefaultXmlNamespace = "http://www.bradycorp.com/PipemarkerEntitiesNames";     
        /// <summary>
        /// Each property reads the attribute of the same name on the root element; an attribute
        /// missing from the document leaves its property null.
        /// </summary>
        [XmlAttribute] public string CommonNamePrefix { get; set; }
        [XmlAttribute] public string SingleRightRightSideArrow { get; set; }
        [XmlAttribute] public string SingleRightLeftSideArrow { get; set; }
        [XmlAttribute] public string SingleLeftRightSideArrow { get; set; }
        [XmlAttribute] public string SingleLeftLeftSideArrow { get; set; }
        [XmlAttribute] public string PairedTopRightArrow { get; set; }
        [XmlAttribute] public string PairedBottomRightArrow { get; set; }
        [XmlAttribute] public string PairedTopLeftArrow { get; set; }
        [XmlAttribute] public string PairedBottomLeftArrow { get; set; }
        [XmlAttribute] public string FirstLegendLine { get; set; }
        [XmlAttribute] public string SecondLegendLine { get; set; }
        [XmlAttribute] public string SupplementalDataLine { get; set; }
        [XmlAttribute] public string FirstImage { get; set; }
        [XmlAttribute] public string SecondImage { get; set; }
        [XmlAttribute] public string ThirdImage { get; set; }
        [XmlAttribute] public string FourthImage { get; set; }
        [XmlAttribute] public string FifthImage { get; set; }
        [XmlAttribute] public string SixthImage { get; set; }
        [XmlAttribute] public string Frame { get; set; }

        public static PipemarkerEntitiesNames DeserializePipemarkerEntitiesNames()
        {
            XmlSerializer serializer = new(typeof(PipemarkerEntitiesNames));
            Assembly assembly = Assembly.GetAssembly(typeof(PipemarkerEntitiesNames));
            // A manifest resource name combines the default namespace, the folder path and the
            // file name; GetManifestResourceStream returns null when no resource has that name.
            Stream stream = assembly.GetManifestResourceStream("Pipemarkers.PipemarkerEntitiesNames.PipemarkerEntitiesNames.xml");
            if (stream == null) return null;
            // Malformed XML makes Deserialize throw InvalidOperationException instead of returning
            // null.
            return (PipemarkerEntitiesNames)serializer.Deserialize(stream);
        }
    }
}

/*
 * Maps each pipemarker entity role to a name: a common prefix, single and paired arrows, legend
 * lines, six images and the frame. The names are loaded from an XML resource embedded in the
 * assembly. Every name is an attribute of one root element in the declared namespace, so the
 * resource's attribute names must match these property names. DeserializePipemarkerEntitiesNames
 * is the loader. It returns null when the resource is missing, and any attribute absent from the
 * XML leaves its property null.
 */
using System.Reflection;
using System.Xml.Serialization;

namespace Pipemarkers.ClpRollform
{
    [XmlRoot(ElementName = "PipemarkerEntitiesNames", Namespace = "http://www.syrinia.com/PipemarkerEntitiesNames")]
    public class PipemarkerEntitiesNames
    {
        /// <summary>
        /// Same value as the XmlRoot namespace. XmlSerializer throws InvalidOperationException if
        /// the resource's root element uses another namespace or name.
        /// </summary>
        public const string DefaultXmlNamespace = "http://www.syrinia.com/PipemarkerEntitiesNames";

        [XmlAttribute]
        public string CommonNamePrefix { get; set; }

        #region single arrow names

        [XmlAttribute]
        public string SingleRightRightSideArrow { get; set; }

        [XmlAttribute]
        public string SingleRightLeftSideArrow { get; set; }

        [XmlAttribute]
        public string SingleLeftRightSideArrow { get; set; }

        [XmlAttribute]
        public string SingleLeftLeftSideArrow { get; set; }

        #endregion

        #region paired arrow names

        [XmlAttribute]
        public string PairedTopRightArrow { get; set; }

        [XmlAttribute]
        public string PairedBottomRightArrow { get; set; }

        [XmlAttribute]
        public string PairedTopLeftArrow { get; set; }

        [XmlAttribute]
        public string PairedBottomLeftArrow { get; set; }

        #endregion

        #region legend line names

        [XmlAttribute]
        public string FirstLegendLine { get; set; }

        [XmlAttribute]
        public string SecondLegendLine { get; set; }

        [XmlAttribute]
        public string SupplementalDataLine { get; set; }

        #endregion

        #region image names

        [XmlAttribute]
        public string FirstImage { get; set; }

        [XmlAttribute]
        public string SecondImage { get; set; }

        [XmlAttribute]
        public string ThirdImage { get; set; }

        [XmlAttribute]
        public string FourthImage { get; set; }

        [XmlAttribute]
        public string FifthImage { get; set; }

        [XmlAttribute]
        public string SixthImage { get; set; }

        #endregion

        [XmlAttribute]
        public string Frame { get; set; }

        /// <summary>
        /// Deserializes the embedded PipemarkerEntitiesNames.xml resource
        /// </summary>
        /// <returns></returns>
        public static PipemarkerEntitiesNames DeserializePipemarkerEntitiesNames()
        {
            var ser = new XmlSerializer(typeof(PipemarkerEntitiesNames));
            var assembly = Assembly.GetAssembly(typeof(PipemarkerEntitiesNames));
            // The manifest name must match exactly. If no resource is embedded under this name,
            // the method returns null rather than throwing.
            var stream = assembly.GetManifestResourceStream("Pipemarkers.Standards.ClpRollform.PipemarkerEntitiesNames.xml");
            if (stream == null) return null;
            // Malformed XML makes Deserialize throw InvalidOperationException instead of returning
            // null.
            return (PipemarkerEntitiesNames)ser.Deserialize(stream);
        }

    }
}

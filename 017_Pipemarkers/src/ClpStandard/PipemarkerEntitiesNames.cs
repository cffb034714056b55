using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using PE.UDF;
using CymeNia.UDF;
namespace Pipemarkers.ClpStandard
{
    /// <summary>
    /// A parser class for PipemarkerEntitesNames.xml
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute( ElementName = "PipemarkerEntitiesNames", Namespace = "http://www.bradycorp.com/PipemarkerEntitiesNames" )]
    public class PipemarkerEntitiesNames
    {
        /// <summary>
        /// Holds the same namespace as the XmlRoot attribute, so the two must stay identical or
        /// deserialization will not match the root element.
        /// </summary>
        public const string DefaultXmlNamespace = "http://www.bradycorp.com/PipemarkerEntitiesNames";

        #region Properties

        /// <summary>
        /// a common naming prefix for all
        /// </summary>
        [XmlAttribute]
        public string CommonNamePrefix { get; set; }

        /// <summary>
        /// The upper black right side arrow name
        /// </summary>
        [XmlAttribute]
        public string SingleRightRightSideArrow { get; set; }

        /// <summary>
        /// The upper black right side arrow name
        /// </summary>
        [XmlAttribute]
        public string SingleRightLeftSideArrow { get; set; }

        /// <summary>
        /// The upper black right side arrow name
        /// </summary>
        [XmlAttribute]
        public string SingleLeftRightSideArrow { get; set; }

        /// <summary>
        /// The upper black right side arrow name
        /// </summary>
        [XmlAttribute]
        public string SingleLeftLeftSideArrow { get; set; }

        /// <summary>
        /// The paired black arrow pointng top right name
        /// </summary>
        [XmlAttribute]
        public string PairedTopRightArrow { get; set; }

        /// <summary>
        /// The paired black arrow pointing bottom right name
        /// </summary>
        [XmlAttribute]
        public string PairedBottomRightArrow { get; set; }

        /// <summary>
        /// The paired black arrow pointng top left name
        /// </summary>
        [XmlAttribute]
        public string PairedTopLeftArrow { get; set; }

        /// <summary>
        /// The paired black arrow pointing bottom left name
        /// </summary>
        [XmlAttribute]
        public string PairedBottomLeftArrow { get; set; }

        /// <summary>
        /// The first legend line name
        /// </summary>
        [XmlAttribute]
        public string FirstLegendLine { get; set; }

        /// <summary>
        /// The second legend line name
        /// </summary>
        [XmlAttribute]
        public string SecondLegendLine { get; set; }

        /// <summary>
        /// The supplemental data line name
        /// </summary>
        [XmlAttribute]
        public string SupplementalDataLine { get; set; }

        /// <summary>
        /// The first image name
        /// </summary>
        [XmlAttribute]
        public string FirstImage { get; set; }

        /// <summary>
        /// The second image name
        /// </summary>
        [XmlAttribute]
        public string SecondImage { get; set; }

        /// <summary>
        /// The third image name
        /// </summary>
        [XmlAttribute]
        public string ThirdImage { get; set; }

        /// <summary>
        /// The fourth image name
        /// </summary>
        [XmlAttribute]
        public string FourthImage { get; set; }

        /// <summary>
        /// The fifth image name
        /// </summary>
        [XmlAttribute]
        public string FifthImage { get; set; }

        /// <summary>
        /// The sixth image name
        /// </summary>
        [XmlAttribute]
        public string SixthImage { get; set; }

        /// <summary>
        /// The frame name
        /// </summary>
        [XmlAttribute]
        public string Frame { get; set; }
      
        #endregion

        #region Public methods

        /// <summary>
        /// A method to Deserialize an Pipemarker Entites Names
        /// </summary>
        public static PipemarkerEntitiesNames DeserializePipemarkerEntitiesNames()
        {
            // XmlSerializer matches the root element name and namespace given in the XmlRoot
            // attribute; a resource with a different namespace fails to deserialize.
            var namesSerializer = new XmlSerializer(typeof(PipemarkerEntitiesNames));
            Assembly assembly = Assembly.GetAssembly(typeof(PipemarkerEntitiesNames));
            // A manifest resource name is the assembly's default namespace plus the folder path,
            // so moving or renaming the XML file, or changing the project's default namespace,
            // changes this string and the lookup then returns null.
            Stream defaultDataStream = assembly.GetManifestResourceStream("Pipemarkers.Standards.ClpStandard.PipemarkerEntitiesNames.xml");
            // A missing resource yields null rather than an exception, so callers must check the
            // result for null.
            if (defaultDataStream == null) return null;
            // The resource stream is not disposed here.
            return (PipemarkerEntitiesNames)namesSerializer.Deserialize(defaultDataStream);           
        }

        #endregion
    }
}

using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace CymeNia.UDF.Databinding
{
    public static class DataBindingFactory
    {

        /// <summary>
        /// Represents the name of the "Adapter" entries in the data adapter config file.
        /// </summary>
        private const string ConfigAdapterEntry = "Adapter";
        /// <summary>
        /// Represents the name of the "TypeId" element in a "Adapter" entry in the data 
        /// adapter config file.
        /// </summary>
        private const string ConfigConstTypeId = "TypeId";

        /// <summary>
        /// Represents the name of the "Assembly" element in a "Adapter" entry in the data 
        /// adapter config file.
        /// </summary>
        private const string ConfigConstAssembly = "Assembly";

        /// <summary>
        /// Represents the name of the "ClassName" element in a "Adapter" entry in the data 
        /// adapter config file.
        /// </summary>
        private const string ConfigConstClassName = "ClassName";

        #region Instance Properties
        public static string DataAdapterConfigResourceName { get; set; }
        public static string DataAdapterConfigAssemblyName { get; set; }

        public static bool ConvertFromDelimitedTextAdapter { get; set; }

        public static bool ConvertFromBwsExcelAdapter { get; set; }

        public static bool HasUnsupportedSchemeOrAdapter { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a new adapter for typeId from the XML resource named by
        /// DataAdapterConfigAssemblyName and DataAdapterConfigResourceName, and both must be set
        /// first. Returns null when no entry matches or when the created object is not an
        /// IUdfDataAdapter.
        /// </summary>
        public static IUdfDataAdapter GetAdapter(Guid typeId)
        {
            if ((string.IsNullOrWhiteSpace(DataAdapterConfigAssemblyName)) ||
                (string.IsNullOrWhiteSpace(DataAdapterConfigResourceName)))
            {
                throw new Exception("The property DataAdapterConfigPath must be set to the path of a config file containing information about supported data adapters.");
            }

            // This code creates an adapter given the typeId of the adapter. This is
            // done using a configuration file (in XML format) designed specifically for 
            // this purpose. LE looks up the adapter in the
            // confg file and then reads the Assembly and ClassName elements to create
            // a corresponding instance of the adapter.

            IUdfDataAdapter adapter = null;

            // First try getting this form the list from the resource.
            Assembly assembly = Assembly.Load(new AssemblyName(DataAdapterConfigAssemblyName));
            // If the resource name is not found, the stream is null and loading the XML throws.
            using (Stream stream = assembly.GetManifestResourceStream(DataAdapterConfigResourceName))
            {
                XDocument configFile = XDocument.Load(stream);

                // Entries are scanned in document order and the first match wins. A malformed
                // TypeId in any entry scanned before the match throws FormatException.
                XElement foundEntry = (from entry in configFile.Descendants(ConfigAdapterEntry)
                                       where (from attr in entry.Attributes(ConfigConstTypeId)
                                              where Guid.Parse(attr.Value) == typeId
                                              select attr).Any()
                                       select entry).FirstOrDefault();

                if (foundEntry != null)
                {
                    // Only the entry's first TypeId attribute is checked again here. If that
                    // attribute is not the matching one, null is returned.
                    Guid temp = Guid.Parse(foundEntry.Attributes(ConfigConstTypeId).First().Value);
                    if (temp == typeId)
                    {
                        // Found it!
                        try
                        {
                            // A missing Assembly or ClassName attribute, an unloadable assembly,
                            // or an unknown class all surface as NotSupportedException wrapping
                            // the cause. The class needs a public parameterless constructor.
                            Assembly adapterAssembly = Assembly.Load(
                                new AssemblyName(foundEntry.Attribute(ConfigConstAssembly).Value));
                            Type adapterType = adapterAssembly.GetType(foundEntry.Attribute(ConfigConstClassName).Value);
                            adapter = Activator.CreateInstance(adapterType) as IUdfDataAdapter;
                        }
                        catch (Exception e)
                        {
                            throw new NotSupportedException(
                                "Data adapter configuration file has invalid format.", e);
                        }
                    }
                }

                return adapter;
            }
        }
        #endregion
    }
}

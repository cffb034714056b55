using System.Text.Json;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CymeNia.Common.Framework;

namespace PE.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// Protocol for the PICL properties
    /// </summary>
    [DataContract]
    public class PICLProperties : JsonDataContractBase<PICLProperties>
    {
        /// <summary>
        /// Variable to store the properties
        /// </summary>
        [IgnoreDataMember]
        private PICLProperty[] _properties;

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The property array.</value>
        [DataMember]
        public PICLProperty[] PropertyArray 
        {
            get { return _properties; }
            private set{_properties = value;}
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="piclProperties">The properties</param>
        public PICLProperties(PICLProperty[] piclProperties)
        {
            // Keeps the caller's array reference rather than a copy, so later edits to that array
            // show through PropertyArray.
            _properties = piclProperties;
        }

        /// <summary>
        /// Serializes an object of the type PICLProperties into an array of bytes
        /// </summary>
        /// <returns>Returns an array of bytes</returns>
        public byte[] Serialize()
        {
            return SerializeToJson(this);
        }

        /// <summary>
        /// Deserializes an array of bytes into an object of the type PICLProperties 
        /// </summary>
        /// <param name="bytes">Source of bytes</param>
        /// <returns>Returns the deserialized object</returns>
        public static PICLProperties Deserialize(byte[] bytes)
        {
            // Returns whatever the base deserializer yields; PropertyArray may be null if the JSON
            // omits it.
            return DeserializeFromJson(bytes, false);
        }
    }
}

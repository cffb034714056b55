using System.Text.Json;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;


using CymeNia.Common.Framework;

namespace PE.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// Describes one printer setting by component, group and property id; values are fixed at
    /// construction and only the contract serializer restores them.
    /// </summary>
    [DataContract]
    public class PICLProperty : JsonDataContractBase<PICLProperty>
    {
        [DataMember] public string PropertyName { get; private set; }

        [DataMember] public string ComponentId { get; private set; }

        [DataMember] public string GroupId { get; private set; }

        [DataMember] public string PropertyId { get; private set; }

        /// <summary>
        /// Flag to determine whether the property is part of BidiProperties
        /// </summary>
        /// <value>The is bidi property.</value>
        [DataMember] public bool IsBidiProperty { get; private set; }

        /// <summary>
        /// Returns the component identifier.
        /// </summary>
        /// <returns></returns>
        [IgnoreDataMember]
        public string ComponentIdentifier
        {
            get { return ComponentId; }
        }

        [IgnoreDataMember]
        public string GroupAndPropertyIdentifier
        {
            // Joins group and property ids with a colon, so "7" and "12" give "7:12"; a null id
            // contributes an empty part.
            get { return GroupId + ":" + PropertyId; }
        }

        public PICLProperty(string propertyName, string componentId, string groupId, string propertyId, bool isBidiProperty = false)
        {
            PropertyName = propertyName;
            ComponentId = componentId;
            GroupId = groupId;
            PropertyId = propertyId;
            IsBidiProperty = isBidiProperty;
        }

        /// <summary>
        /// Serializes an object of the type PICLProperty into an array of bytes
        /// </summary>
        /// <returns>Returns an array of bytes</returns>
        public byte[] Serialize()
        {
            // Produces the JSON form of this descriptor through the shared data contract base.
            return SerializeToJson(this);
        }
    }
}

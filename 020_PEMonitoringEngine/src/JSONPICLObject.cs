/*
 * Carries PICL property traffic as a JSON data contract: one object can hold get, set and
 * subscribe requests, responses and two all-properties flags. Because every member uses
 * EmitDefaultValue = false, false flags and null lists are left out of the JSON. Serialize hands
 * the whole object to the base class's SerializeToJson and returns its bytes. Each
 * PropertyGetResponse can be matched to a PICLProperty by component and GUID, and its GUID can be
 * split into group and name parts.
 */
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol.PICL;
using CymeNia.Common.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PE.MonitoringEngine
{
    [DataContract]
    public class JSONPICLObject : JsonDataContractBase<JSONPICLObject>
    {
        [DataMember(EmitDefaultValue = false)]
        public bool GetAllProperties { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertyGetRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertySetRequest> PropertySetRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertySubscribeRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetResponse> PropertyGetResponses { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool SubscribeAllCurrentAndNewProperties { get; set; }

        public byte[] Serialize()
        {
            return JsonDataContractBase<JSONPICLObject>.SerializeToJson(this);
        }
    }

    [DataContract]
    public struct PropertyGetRequest
    {
        /// <summary>
        /// Parameters share the property names, so this. is needed to assign the properties rather
        /// than the parameters.
        /// </summary>
        public PropertyGetRequest(string Component, string GUID)
        {
            this.Component = Component;
            this.GUID = GUID;
        }

        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string GUID { get; set; }
    }

    [DataContract]
    public struct PropertySetRequest
    {
        public PropertySetRequest(string Component, string GUID, string Value)
        {
            this.Component = Component;
            this.GUID = GUID;
            this.Value = Value;
        }

        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// As a struct, a default instance has every string null, so GUID-based helpers need GUID set
    /// first.
    /// </summary>
    [DataContract]
    public struct PropertyGetResponse
    {
        public const string Successful = "Successful";
        public const string PropertyNotFound = "Property Not Found";
        public const string PropertyNoLongerAvailable = "Property No Longer Available";

        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string ComponentString { get; set; }
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public string GroupString { get; set; }
        [DataMember]
        public string NameString { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string Status { get; set; }

        /// <summary>
        /// Matches when both ComponentIdentifier equals Component and GroupAndPropertyIdentifier
        /// equals GUID, ignoring case, so "abc" matches "ABC".
        /// </summary>
        public bool EqualTo(PICLProperty piclProperty)
        {
            if (string.Equals(piclProperty.ComponentIdentifier, Component,
                StringComparison.OrdinalIgnoreCase) &&
                string.Equals(piclProperty.GroupAndPropertyIdentifier, GUID,
                StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public string GetPropertyGroupId()
        {
            // For GUID "G1:P7" this gives "G1"; with no colon it gives the whole GUID; a null GUID
            // throws.
            return GUID.Split(':').FirstOrDefault();
        }
        public string GetPropertyNameId()
        {
            // For "G1:P7" this gives "P7"; for "G1:X:P7" it still gives "P7", the last segment.
            return GUID.Split(':').LastOrDefault();
        }
    }
}

/*
 * Read-only Newtonsoft.Json converter that turns a JSON object into a dictionary mapping AppType
 * to HorizontalAlignment. JsonConverterContractResolver assigns it to that exact dictionary type.
 * Reading loads the whole object and converts it. Any failure is logged and then passed on to the
 * caller.
 */
using System;
using System.Collections.Generic;
using BelneNor.Models.AppDefaults;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PE.UDF.Enumerations;
using CymeNia.Logging;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;

namespace BelneNor.Converters.JsonConverters
{
    // ReSharper disable once InconsistentNaming
    internal class JsonAppTypeHorizontalAlignmentConverter : JsonConverter<Dictionary<AppType, HorizontalAlignment>>
    {
        public override void WriteJson(JsonWriter writer, Dictionary<AppType, HorizontalAlignment> value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The existing value is not used, so each call returns a new dictionary built only from
        /// the JSON.
        /// </summary>
        public override Dictionary<AppType, HorizontalAlignment> ReadJson(JsonReader reader, Type objectType, Dictionary<AppType, HorizontalAlignment> existingValue, bool hasExistingValue,
                                                                          JsonSerializer serializer)
        {
            try
            {
                // JObject.Load expects the reader to be on an object. A JSON array or scalar fails
                // here and goes to the catch block.
                return JObject.Load(reader).ToObject<Dictionary<AppType, HorizontalAlignment>>();
            }
            catch(Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error when trying to deserialize JSON HorizontalAlignment type.");
                // Rethrowing keeps the original stack trace. The caller still sees the failure
                // after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Because CanWrite is false, Newtonsoft serializes this type with its default handling and
        /// never calls WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
        public override bool CanRead
        {
            get { return true; }
        }
    }
}

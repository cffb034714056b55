/*
 * Newtonsoft contract resolver that attaches this project's read-only converters by exact type:
 * Color, and the AppType-to-alignment dictionaries. All other types keep the default contract. It
 * is used through the shared Instance.
 */
using System.Collections.Generic;
using System.Drawing;
using BelneNor.Models.AppDefaults;
using Newtonsoft.Json.Serialization;
using PE.UDF.Enumerations;
using Color = System.Drawing.Color;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace BelneNor.Converters.JsonConverters
{
    // ReSharper disable once InconsistentNaming
    internal class JsonConverterContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// The constructor is private, so callers must use the static Instance.
        /// </summary>
        private JsonConverterContractResolver() { }

        protected override JsonContract CreateContract(System.Type objectType)
        {
            // The default contract is built first, and only its Converter is replaced. Types are
            // matched exactly, so a subclass or another dictionary type keeps the default
            // handling.
            JsonContract contract = base.CreateContract(objectType);
 
            if (objectType == typeof(Color))
                contract.Converter = new JsonColorConverter();
            else if(objectType == typeof(Dictionary<AppType, HorizontalAlignment>))
                contract.Converter = new JsonAppTypeHorizontalAlignmentConverter();
            else if(objectType == typeof(Dictionary<AppType, VerticalAlignment>))
                contract.Converter = new JsonAppTypeVerticalAlignmentConverter();
            
            return contract;
        }

        /// <summary>
        /// One shared resolver. Pass it as ContractResolver in the serializer settings.
        /// </summary>
        public static readonly JsonConverterContractResolver Instance = new JsonConverterContractResolver();
    }
}

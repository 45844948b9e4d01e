using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Resto.Front.Api.EgyptianEReceipt.Helpers
{
    static class UploaderExtension
    {
        /// <summary>
        /// The receipt's JSON: camelCase names, nulls left out and enums written as their names.
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };
    }
}

/*
 * Builds Json.NET settings that write property names in camel case and indent the output. Each
 * call returns a new settings object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seltezo.Sketcher.Panel.Utils
{
    public class JsonSerializerCustomSettings
    {

        /// <summary>
        /// Convert all string to camel cased 
        /// </summary>
        public static JsonSerializerSettings GetJsonSerializerCustomSettings()
        {
            var contractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
            return new JsonSerializerSettings() { ContractResolver = contractResolver, Formatting = Formatting.Indented };
        }
    }
}

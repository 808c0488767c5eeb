/*
 * Builds Json.NET settings that write property names in camelCase, for example ProtocolPath as
 * "protocolPath", with indented output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seltezo.DataFunctionPanel.Utils
{
    public class JsonSerializerCustomSettings
    {
        public static JsonSerializerSettings GetJsonSerializerCustomSettings()
        {
            // Each call returns a new settings object with its own resolver, so callers can change
            // it without affecting each other.
            var jsonResolver = new DefaultContractResolver();

            jsonResolver.NamingStrategy = new CamelCaseNamingStrategy();

            return new JsonSerializerSettings()
            {
                ContractResolver = jsonResolver,
                Formatting = Formatting.Indented
            };
        }
    }
}

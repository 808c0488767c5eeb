using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// JSON written for the web pages of the panels: camel-cased member names, indented.
    /// </summary>
    public static class JsonSerializerCustomSettings
    {
        public static JsonSerializerSettings GetJsonSerializerCustomSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
                Formatting = Formatting.Indented
            };
        }
    }
}

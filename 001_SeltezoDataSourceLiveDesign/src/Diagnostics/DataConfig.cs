using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// The JSON key is the camel-case "liveDesignServerUrl".
    /// </summary>
    public class DataConfig
    {
        /// <summary>
        /// Url of the LiveDesign Data Api server
        /// </summary>
        [JsonProperty("liveDesignServerUrl")]
        public string LiveDesignServerUrl { get; set; }
    }
}

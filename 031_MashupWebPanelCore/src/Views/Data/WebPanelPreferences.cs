using Newtonsoft.Json;

namespace MashupWebPanel.Core.Views.Data
{
    /// <summary>
    /// The preferences handed to the web page, serialized with camelCase names.
    /// </summary>
    public class WebPanelPreferences
    {
        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }
        [JsonProperty("isDebug")]
        public bool IsDebug { get; set; }
        [JsonProperty("tempFolder")]
        public string TempFolder { get; set; }
    }
}

/*
 * Maps the gadget's config.json onto objects through Newtonsoft.Json, whose JsonProperty names
 * match the lowercase JSON keys. LiveDesignGadgetCheckWorker compares Visualizer.Url, Data and
 * Authentication against local settings.
 */
using Seltezo.DataSource.LiveDesign.Diagnostics.Workers;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class LiveDesignGadgetConfig
    {
        [JsonProperty("visualizer")]
        public VisualizerConfig Visualizer { get; set; }
        [JsonProperty("data")]
        public DataConfig Data { get; set; }
        [JsonProperty("authentication")]
        public AuthenticationConfig Authentication { get; set; }
    }

    public class VisualizerConfig
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("entryPointDocumentIdOrPath")]
        public string EntryPointDocumentIdOrPath { get; set; }
    }
}

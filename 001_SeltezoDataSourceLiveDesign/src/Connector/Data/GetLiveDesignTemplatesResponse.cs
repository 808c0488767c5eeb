/*
 * Carries a template folder tree under Root, together with an IsOk flag and an error message.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetLiveDesignTemplatesResponse
    {
        [JsonProperty("root")]
        public SpotfireFolder Root { get; set; }

        [JsonProperty("isOk")]
        public bool IsOk { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}

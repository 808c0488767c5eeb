/*
 * Requests the LiveDesign library with the given login, with a JSON flag to force a refresh.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetLibraryRequest
    {
        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }

        [JsonProperty("forceRefresh")]
        public bool ForceRefresh { get; set; }
    }
}

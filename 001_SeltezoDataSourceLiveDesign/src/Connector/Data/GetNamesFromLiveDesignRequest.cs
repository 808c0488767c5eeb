/*
 * Holds two JSON flags: whether names should be fetched from LiveDesign, and whether to force a
 * refresh.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetNamesFromLiveDesignRequest
    {
        [JsonProperty("shouldFetchNamesFromLiveDesign")]
        public bool ShouldFetchNamesFromLiveDesign { get; set; }

        [JsonProperty("forceRefresh")]
        public bool ForceRefresh { get; set; }
    }
}

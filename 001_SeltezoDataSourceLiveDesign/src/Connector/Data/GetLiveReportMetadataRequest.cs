/*
 * Names a live report by its string id, with the login to use when reading its metadata.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetLiveReportMetadataRequest
    {
        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }

        [JsonProperty("liveReportId")]
        public string LiveReportId { get; set; }
    }
}

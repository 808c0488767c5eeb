/*
 * Identifies a column in a live report, both by string id, with the login under the JSON key
 * "loginInfo".
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class ManageProjectColumnRequest
    {
        [JsonProperty("reportId")]
        public string ReportId { get; set; }

        [JsonProperty("columnId")]
        public string ColumnId { get; set; }

        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }
    }
}

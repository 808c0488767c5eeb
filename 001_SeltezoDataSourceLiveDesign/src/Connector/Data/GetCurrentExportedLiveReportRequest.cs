/*
 * Identifies a data table by name and id to look up its exported live report; the login travels
 * under the JSON key "loginInfo".
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetCurrentExportedLiveReportRequest
    {
        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }

        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }

        [JsonProperty("dataTableId")]
        public string DataTableId { get; set; }
    }
}

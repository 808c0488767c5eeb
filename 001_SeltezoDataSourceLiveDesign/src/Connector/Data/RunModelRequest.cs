/*
 * Names a column by string id and a report by int id, with the login and a FailedOnly flag, for
 * running a model.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class RunModelRequest
    {
        [JsonProperty("columnId")]
        public string ColumnId { get; set; }

        [JsonProperty("reportId")]
        public int ReportId { get; set; }

        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }

        [JsonProperty("failedOnly")]
        public bool FailedOnly { get; set; }
    }
}

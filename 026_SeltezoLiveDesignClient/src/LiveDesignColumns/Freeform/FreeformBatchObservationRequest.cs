using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform
{
    /// <summary>
    /// Sets one value on several entities of a freeform column in one asynchronous server task.
    /// </summary>
    public class FreeformBatchObservationRequest
    {
        [JsonProperty("entity_ids")]
        public List<string> EntityIds { get; set; }
        [JsonProperty("column_id")]
        public string ColumnId { get; set; }
        [JsonProperty("values")]
        public List<string> Values { get; set; }
        [JsonProperty("live_report_id")]
        public string LiveReportId { get; set; }
    }
}

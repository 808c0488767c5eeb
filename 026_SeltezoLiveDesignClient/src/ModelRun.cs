using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents a Model run
    /// </summary>
    public class ModelRun
    {
        /// <summary>
        /// EntityIds starts empty so entity ids can be appended without creating the list first.
        /// </summary>
        public ModelRun()
        {
            this.EntityIds = new List<string>();
        }

        /// <summary>
        /// Represent the entity ids of structures to run the model for
        /// </summary>
        [JsonProperty("entity_ids")]
        public List<string> EntityIds { get; set; }

        /// <summary>
        /// Represent the column id of the model to run
        /// </summary>
        [JsonProperty("column_id")]
        public string ColumnId { get; set; }

        /// <summary>
        /// Represent the Live Report id where the model to run is found 
        /// </summary>
        [JsonProperty("live_report_id")]
        public string LiveReportId { get; set; }

        /// <summary>
        /// Represent the request id
        /// </summary>
        [JsonProperty("request_id")]
        public string RequestId { get; set; }

        /// <summary>
        /// Represent the task id
        /// </summary>
        [JsonProperty("task_id")]
        public string TaskId { get; set; }
    }
}

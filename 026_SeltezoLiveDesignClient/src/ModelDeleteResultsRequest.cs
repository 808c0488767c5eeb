using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represent the entity target of a request to delete Model Results
    /// </summary>
    public class ModelDeleteResultsEntityTarget
    {
        /// <summary>
        /// Create a new instance of a ModelDeleteResultsEntityTarget
        /// </summary>
        public ModelDeleteResultsEntityTarget()
        {
            // Both target lists start empty so callers can add ids directly, and they serialize as
            // empty arrays rather than null.
            this.EntityIds = new List<string>();
            this.LiveReportIds = new List<string>();
        }

        /// <summary>
        /// Gets/Sets a list of EntityIds to delete result for
        /// </summary>
        [JsonProperty("entity_ids")]
        public List<string> EntityIds { get; set; }

        /// <summary>
        /// Gets/Sets a list of Live Reports to delete results for
        /// </summary>
        [JsonProperty("live_report_ids")]
        public List<string> LiveReportIds { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if results from models failed should only be deleted
        /// </summary>
        [JsonProperty("failed_only")]
        public bool FailedOnly { get; set; }
    }

    /// <summary>
    /// Represent a request to delete Model Results
    /// </summary>
    public class ModelDeleteResultsRequest
    {
        /// <summary>
        /// Gets/Sets model target to delete results for 
        /// </summary>
        [JsonProperty("model_target")]
        public ModelTarget ModelTarget { get; set; }

        /// <summary>
        /// Gets/Sets the entity targets to delete result for
        /// </summary>
        [JsonProperty("entity_target")]
        public ModelDeleteResultsEntityTarget EntityTarget { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if the model should be run immediately after the result deletion
        /// </summary>
        [JsonProperty("rerun_model_immediately")]
        public bool RerunModelImmediately { get; set; }
    }

    /// <summary>
    /// Represent the response to a request to delete Model results
    /// </summary>
    public class ModelDeleteResultsResponse : ModelDeleteResultsRequest
    {
        /// <summary>
        /// Gets/Sets the request ID
        /// </summary>
        [JsonProperty("request_id")]
        public string RequestId { get; set; }

        /// <summary>
        /// Gets/Sets the task id
        /// </summary>
        [JsonProperty("task_id")]
        public string TaskId { get; set; }

        /// <summary>
        /// Gets/Sets th id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}

using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform
{
    /// <summary>
    /// One value recorded in a freeform column for a single entity. It is identified by the
    /// project, the entity and the addable column, and optionally the report where the value was
    /// found.
    /// </summary>
    public class Observation
    {
        /// <summary>
        /// The project ID containing this observation.
        /// </summary>
        [JsonProperty("project_id")]
        public string ProjectId { get; set; }

        /// <summary>
        /// The unique entity ID of the observed subject. This could be the ID of a compound, a lead series, a link, or any objects in the _History_ (such as _Column Ordering Changed_, or _New Notebook Created_, etc.).
        /// </summary>
        [JsonProperty("entity_id")]
        public string EntityId { get; set; }

        /// <summary>
        /// The defined column that the value belongs to.
        /// </summary>
        [JsonProperty("addable_column_id")]
        public string AddableColumnId { get; set; }

        /// <summary>
        /// The value of the observation.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// When the value has been found in a specific report.
        /// </summary>
        [JsonProperty("live_report_id")]
        public string LiveReportId { get; set; }
    }
}

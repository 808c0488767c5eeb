using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents the Live Report Statistics containing the number of rows, visible rows, filtered rows, hidden rows and frozen rows
    /// </summary>
    public class LiveReportStatistics
    {
        /// <summary>
        /// The total number of rows is all rows of the LiveReport (include hidden and filtered rows)
        /// </summary>
        [JsonProperty("total_rows")]
        public int TotalRows { get; set; }

        /// <summary>
        /// The number of rows visible in the LiveReport
        /// </summary>
        [JsonProperty("visible_rows")]
        public int VisibleRows { get; set; }

        /// <summary>
        /// The number of rows filtered by the LiveReport filter.
        /// </summary>
        [JsonProperty("filtered_rows")]
        public int FilteredRows { get; set; }

        /// <summary>
        /// The number of rows hidden by the LiveReport manual filters.
        /// </summary>
        [JsonProperty("hidden_rows")]
        public int HiddenRows { get; set; }

        /// <summary>
        /// The number of rows frozen on the top of the LiveReport table.
        /// </summary>
        [JsonProperty("frozen_rows")]
        public int FrozenRows { get; set; }
    }
}

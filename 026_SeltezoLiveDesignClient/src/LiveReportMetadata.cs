using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Contains all the metadata information about a LiveReport a dictionary of columns, Live Report Id, StatisticsState. 
    /// </summary>
    public class LiveReportMetadata
    {
        /// <summary>
        /// The id of the LiveReport.
        /// </summary>
        [JsonProperty("live_report_id")]
        public string ReportId { get; set; }

        /// <summary>
        /// The state of the live report, e.g. complete when the rendering of the report has been completed.
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// A collection of Live Report statistics. Determines the attributes total rows visible rows, filtered rows, hidden rows, and 
        /// frozen rows inside the Live Report report as well.
        /// </summary>
        [JsonProperty("Stats")]
        public LiveReportStatistics Statistics { get; set; }

        /// <summary>
        /// Metadata linked to the LiveReport columns.
        /// </summary>
        [JsonProperty("columns")]
        public Dictionary<int, LiveDesignColumnMetaData> Columns { get; set; }
    }
}

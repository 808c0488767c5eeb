using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Request to export a Live Report message
    /// </summary>
    public class LiveReportExportRequest
    {
        /// <summary>
        /// Create a new instance of <see cref="LiveReportExportRequest"/> object
        /// </summary>
        /// <param name="reportId">The report ID </param>
        public LiveReportExportRequest(string reportId)
        {
            // Export type defaults to "SDF"; set ExportType afterwards to request another format.
            this.ReportId = reportId;
            this.ExportType = "SDF";
            // Both lists start empty so callers can add to them directly, and the request
            // serializes them as empty arrays rather than null.
            this.ColumnsIds = new List<int>();
            this.EntityIds = new List<string>();
        }

        /// <summary>
        /// Gets/Sets the entities IDs to export
        /// </summary>
        [JsonProperty("entity_ids")]
        public List<string> EntityIds { get; set; }

        /// <summary>
        ///  Gets/Sets the column IDs to export
        /// </summary>
        [JsonProperty("column_ids")]
        public List<int> ColumnsIds { get; set; }

        /// <summary>
        ///  Gets/Sets the export type
        /// </summary>
        [JsonProperty("type")]
        public string ExportType { get; set; }

        /// <summary>
        /// Gets/Sets the report id 
        /// </summary>
        [JsonProperty("live_report_id")]
        public string ReportId { get; set; }
    }
}

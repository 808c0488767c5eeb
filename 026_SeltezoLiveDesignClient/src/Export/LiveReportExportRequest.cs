using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.Export
{
    /// <summary>
    /// This is a request to export a liveReport.
    /// This class is used to send the request. Please note that is contains only WHAT has to be given.
    /// The server will find the corresponding entities ids for the property listed in the report object to then
    /// command the R-Service to create a structure file with 3D entities corresponding to the properties
    /// provided by the type parameter
    /// </summary>
    public class LiveReportExportRequest
    {
        /// <summary>
        /// Initializes a new instance of the LiveReportExportRequest class and sets the report id, the export type to "SDF" and instantiates the column ID and entity ID lists.
        /// </summary>
        /// <param name="reportId">The report ID.</param>
        public LiveReportExportRequest(string reportId)
        {
            // With this constructor the export defaults to SDF. The empty lists mean every row and
            // every column is exported.
            ReportId = reportId;
            ExportType = LiveReportExportType.SDF;
            ColumnsIds = new List<int>();
            EntityIds = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the LiveReportExportRequest class and sets the report id and the export type as well as instantiating the column ID and entity ID lists.
        /// </summary>
        /// <param name="reportId">The report ID.</param>
        /// <param name="exportType">The type of export. It can usually be either SDF or CSV.</param>
        public LiveReportExportRequest(string reportId, string exportType)
        {
            // The type is sent as given and is not checked here. The LiveReportExportType
            // constants hold the known values.
            ReportId = reportId;
            ExportType = exportType;
            ColumnsIds = new List<int>();
            EntityIds = new List<string>();
        }

        /// <summary>
        /// Defines which rows should be exported. If none are specified, all the rows will be exported.
        /// </summary>
        [JsonProperty("entity_ids")]
        public List<string> EntityIds { get; set; }

        /// <summary>
        /// Defines which column(s) should be exported. If none are specified, all the columns will be exported.
        /// </summary>
        [JsonProperty("column_ids")]
        public List<int> ColumnsIds { get; set; }

        /// <summary>
        /// Currently either SDF (structure data file) or CSV (Comma Sepatared value)
        /// </summary>
        [JsonProperty("type")]
        public string ExportType { get; set; }

        /// <summary>
        /// Unique identifier of the report that will be exported
        /// </summary>
        [JsonProperty("live_report_id")]
        public string ReportId { get; set; }
    }
}

/*
 * Records how a data table was exported from a LiveDesign live report. It holds the source report
 * and project by id and by name, who generated the export, the chemical import formats, per-column
 * metadata and the export flags. It round-trips through JSON under the listed keys.
 */
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class ExportMetadata
    {
        [JsonProperty("reportId")]
        public int ReportId { get; set; }

        [JsonProperty("reportName")]
        public string ReportName { get; set; }

        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("projectName")]
        public string ProjectName { get; set; }

        [JsonProperty("generatedBy")]
        public string GeneratedBy { get; set; }

        [JsonProperty("chemicalImportFormat")]
        public List<string> ChemicalImportFormat { get; set; }

        /// <summary>
        /// Keyed by int. JSON object keys are strings, and Json.NET converts them to ints when
        /// reading.
        /// </summary>
        [JsonProperty("columns")]
        public Dictionary<int, LiveDesignColumnMetaData> Columns { get; set; }

        [JsonProperty("convertFreeformToTags")]
        public bool ConvertFreeformToTags { get; set; }

        [JsonProperty("exportAllColumns")]
        public bool ExportAllColumns { get; set; }

        [JsonProperty("exportAllRows")]
        public bool ExportAllRows { get; set; }
    }
}

/*
 * Describes an edit to a data table. It is read from and written to JSON keys that match each
 * property. The table is named by id and by current name, with a new name alongside. The request
 * also carries the same options as an import: which structure formats to generate, which live
 * report and project supply the data, a template to apply, whether freeform values become tags,
 * whether all columns and rows are exported, and whether a table plot is created. LoginInput holds
 * the credentials for the call.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class EditLiveDesignDataTableRequest
    {
        [JsonProperty("dataTableId")]
        public string DataTableId { get; set; }

        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }
        
        /// <summary>
        /// Separate from DataTableName, so one request carries both the current name and the target
        /// name.
        /// </summary>
        [JsonProperty("newDataTableName")]
        public string NewDataTableName { get; set; }

        [JsonProperty("generateMolFile")]
        public bool GenerateMolFile { get; set; }

        [JsonProperty("generatePNG")]
        public bool GeneratePNG { get; set; }

        [JsonProperty("generateSmiles")]
        public bool GenerateSmiles { get; set; }

        [JsonProperty("generateInChi")]
        public bool GenerateInChi { get; set; }
        
        [JsonProperty("generateLiveReportImage")]
        public bool GenerateLiveReportImage { get; set; }
        
        [JsonProperty("reportId")]
        public int ReportId { get; set; }

        [JsonProperty("reportName")]
        public string ReportName { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }

        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("projectName")]
        public string ProjectName { get; set; }

        [JsonProperty("applyToTemplateId")]
        public string ApplyToTemplateId { get; set; }

        [JsonProperty("convertFreeformToTags")]
        public bool ConvertFreeformToTags { get; set; }

        [JsonProperty("exportAllColumns")]
        public bool ExportAllColumns { get; set; }

        [JsonProperty("exportAllRows")]
        public bool ExportAllRows { get; set; }

        [JsonProperty("createTablePlot")]
        public bool CreateTablePlot { get; set; }
    }
}

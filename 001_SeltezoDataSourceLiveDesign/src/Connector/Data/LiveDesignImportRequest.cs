/*
 * Describes an import from a LiveDesign live report into a destination data table. It is read from
 * JSON keys that match the properties. The flags choose which extra representations are generated:
 * mol file, PNG, SMILES, InChI and a live report image. The report and project are each given by
 * both id and name. The template options say whether to apply the result in the current template
 * or in a template given by id, and further flags control tag conversion, column and row export,
 * and a table plot.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class LiveDesignImportRequest
    {
        [JsonProperty("destinationDataTable")]
        public string DestinationDataTable { get; set; }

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

        [JsonProperty("applyInCurrentTemplate")]
        public bool ApplyInCurrentTemplate { get; set; }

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

using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Removal of freeform columns from a LiveReport and their creation anew; names and ids are comma separated, in the same order.
    /// </summary>
    public class RemoveAndCreateResultPropertiesFreeformColumnRequest
    {
        [JsonProperty("console")]
        public string Console { get; set; }

        [JsonProperty("liveReportId")]
        public string LiveReportId { get; set; }

        [JsonProperty("columnName")]
        public string ColumnName { get; set; }

        [JsonProperty("nameSearched")]
        public string NameSearched { get; set; }

        [JsonProperty("freeformColumnIds")]
        public string FreeformColumnIds { get; set; }

        [JsonProperty("skipCheckColumn")]
        public bool SkipCheckColumn { get; set; }

        [JsonProperty("columnTitlePerIndex")]
        public ColumnTitlePerIndex ColumnTitlePerIndex { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }
}

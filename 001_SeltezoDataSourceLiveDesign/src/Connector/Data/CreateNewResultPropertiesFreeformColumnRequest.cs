/*
 * JSON body for creating one freeform column in a LiveReport. Newtonsoft maps each camelCase key
 * to its property. The panel's CreateNewResultProperties reads only LiveReportId, ColumnName and
 * LoginInput from it.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Creation of a freeform column in a LiveReport.
    /// </summary>
    public class CreateNewResultPropertiesFreeformColumnRequest
    {
        [JsonProperty("console")]
        public string Console { get; set; }

        [JsonProperty("liveReportId")]
        public string LiveReportId { get; set; }

        /// <summary>
        /// The name of the freeform text column to create; it is used as given, with no splitting.
        /// </summary>
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }

        [JsonProperty("skipCheckColumn")]
        public bool SkipCheckColumn { get; set; }

        [JsonProperty("columnTitlePerIndex")]
        public ColumnTitlePerIndex ColumnTitlePerIndex { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }
}

/*
 * Asks for tags to be exported from a data table into a column folder of a live report, using the
 * given login.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class ExportTagsRequest
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }

        [JsonProperty("liveReportId")]
        public string LiveReportId { get; set; }

        [JsonProperty("columnFolderName")]
        public string ColumnFolderName { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can Add without a null check.
        /// </summary>
        [JsonProperty("tagsToExport")]
        public List<TagsCollection> TagsToExport { get; set; } = new List<TagsCollection>();
    }
}

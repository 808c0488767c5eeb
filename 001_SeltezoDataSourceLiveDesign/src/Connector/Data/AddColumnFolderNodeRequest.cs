using System.Collections.Generic;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.LiveDesignColumns;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Columns to show in a LiveReport, each under its parent column folder.
    /// </summary>
    public class AddColumnFolderNodeRequest
    {
        [JsonProperty("console")]
        public string Console { get; set; }

        [JsonProperty("liveReportId")]
        public string LiveReportId { get; set; }

        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("addToReportMainFolder")]
        public bool AddToReportMainFolder { get; set; }

        [JsonProperty("columnFolderNodes")]
        public List<ColumnFolderNode> ColumnFolderNodes { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }

    /// <summary>
    /// The same request for several columns at once.
    /// </summary>
    public class AddColumnFolderNodeWithMetadataRequest : AddColumnFolderNodeRequest
    {
    }

    /// <summary>
    /// Columns to stop showing in a LiveReport.
    /// </summary>
    public class RemoveColumnFolderNodeRequest : AddColumnFolderNodeRequest
    {
    }
}

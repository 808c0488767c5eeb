using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represents the response of a search for column folder node in the Live Design application
    /// </summary>
    public class ColumnFolderNodeSearchResponse
    {
        /// <summary>
        /// Gets/Sets the column folder node list found
        /// </summary>
        [JsonProperty("results")]
        public List<ColumnFolderNode> Results { get; set; }

        /// <summary>
        /// Gets/Sets statistics for the nodes found
        /// </summary>
        [JsonProperty("stats")]
        public ColumnFolderNodeSearchResponseStatistics Statistics { get; set; }

        /// <summary>
        /// Gets/Sets the id of the node the next page starts from; empty on the last page
        /// </summary>
        [JsonProperty("next_start_node_id")]
        public string NextStartNodeId { get; set; }
    }
}

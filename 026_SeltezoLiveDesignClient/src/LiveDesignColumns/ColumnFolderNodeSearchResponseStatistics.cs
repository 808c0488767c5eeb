using Newtonsoft.Json;
namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represents statistics about the result of a search for a Column folder node
    /// </summary>
    public class ColumnFolderNodeSearchResponseStatistics
    {
        /// <summary>
        /// Gets/Sets the number of nodes found
        /// </summary>
        [JsonProperty("total_nodes")]
        public int TotalNodes { get; set; }
    }
}

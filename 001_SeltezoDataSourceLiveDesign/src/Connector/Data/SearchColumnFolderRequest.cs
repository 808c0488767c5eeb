/*
 * JSON body for a search of column folders by name; the panel's GetColumnFolder sends SearchString
 * as a full-text search.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A search of a column folder by name.
    /// </summary>
    public class SearchColumnFolderRequest
    {
        [JsonProperty("console")]
        public string Console { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("searchString")]
        public string SearchString { get; set; }

        /// <summary>
        /// Kept as a string. GetColumnFolder parses it to an int and uses 0 when it is not a
        /// number.
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }
}
